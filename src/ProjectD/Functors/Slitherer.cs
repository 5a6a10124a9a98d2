/*
 * Shakes a target transform after a hit. When OnHit arrives while the skeleton's track-0 animation
 * is one of two configured names, the target's local position is pushed along the attack direction
 * by an amount that falls from _maxIntensity to zero over _duration, then is snapped back to the
 * saved position. Another hit is ignored while a shake is running. The hidden settings are exposed
 * read-only and changed through the setters.
 */
using UnityEngine;

namespace Telreto.ProjectD.Functors
{
	public class Slitherer : MonoBehaviour
	{
		[SerializeField]
		private Transform	_targetTransform;

		[SerializeField]
		private SkeletonAnimation _skelAni;

		[SerializeField, HideInInspector]
		private float _maxIntensity = 5.0f;
		
		[SerializeField, HideInInspector]
		private float _duration = 1.0f;
		
		[SerializeField, HideInInspector]
		private MREasingType _easingType = MREasingType.SineEaseInOut;
		
		[SerializeField, HideInInspector]
		private AnimationCurve _easingCurve;

		private float _localTime = 0.0f;

		private bool _isSlithering = false;

		private Vector3 _oldPosition = Vector3.zero;

		private string _playAniName = string.Empty;

		private string _MoveAniName = string.Empty;
		
		private Vector3 _slitherVector = Vector3.zero;

		// for shader
		public float MaxIntensity{ get{ return _maxIntensity; } }

		public float Duration{ get{ return _duration; } }

		public MREasingType EasingType{ get{ return _easingType; } }

		public AnimationCurve EasingCurve{ get{ return _easingCurve; } }
		//~ for shader

		public void	OnHit()
		{
			StartSlithering ();
		}
		
		public void Update()
		{
			_UpdateSlithering ();
		}

		public void SetEasingType(MREasingType easingType)
		{
			_easingType = easingType;
		}
		
		public void SetEasingCurve(AnimationCurve easingCurve)
		{
			_easingCurve = easingCurve;
		}
		
		public void SetIntensity(float intensity)
		{
			_maxIntensity = intensity;
		}
		
		public void SetDuration(float duration)
		{
			_duration = duration;
		}

		public void SetPlayAniName( string aniName )
		{
			_playAniName = aniName;
		}

		public void SetMoveAniName( string aniName )
		{
			_MoveAniName = aniName;
		}

		public void SetAttackDirection( Vector3 attVec )
		{
			_slitherVector = attVec;
		}
		
		/// <summary>
		/// False when track 0 has nothing playing; otherwise true only if the current animation's
		/// name equals the play or the move name.
		/// </summary>
		private bool _IsSlitherAnimaion
		{
			get
			{
				var entry = _skelAni.state.GetCurrent ( 0 );
				if ( entry == null )
				{
					return false;
				}
				
				string curAniName = entry.Animation.Name;
				if ( _playAniName != curAniName &&
				    _MoveAniName != curAniName )
				{
					return false;
				}
				return true;
			}
		}

		public void StartSlithering()
		{
			if ( _isSlithering )
			{
				return;
			}
			
			if ( !_IsSlitherAnimaion )
			{
				return;
			}
			
			_isSlithering = true;

			_BackupTargetTransform ();

			_localTime = 0.0f;
		}
		
		private void _UpdateSlithering()
		{
			if ( !_isSlithering )
			{
				return;
			}
			
			// The restore comes on the update after time reaches the duration, so the last offset
			// frame may sample a normalized time a little above 1.
			if ( _localTime >= _duration )
			{
				_RestoreTargetTransform();
				
				_isSlithering = false;
				return;
			}
			
			// Time advances before sampling, so the first shaken frame is already one deltaTime
			// in. E.g. intensity 5, direction (1,0,0) and an easing that gives 0.5 place the
			// target 2.5 along x.
			_localTime += Time.deltaTime;
			
			float normalTime = _localTime / _duration;
			
			float progress = _GetProgress ( normalTime );

			float deltaIntensity = progress * _maxIntensity;

			Vector3 moveVec =  _slitherVector * deltaIntensity;
			_targetTransform.localPosition = _oldPosition + moveVec;
		}

		private float _GetProgress( float normalTime )
		{
			// A custom curve gives the progress directly; built-in easings are inverted so the
			// offset falls from full to zero as time goes from 0 to 1.
			if ( _easingType == MREasingType.Custom )
			{
				return _easingCurve.Evaluate ( normalTime );
			}
			else
			{
				var easingFunc = MREasingFunctions.GetFunction ( _easingType );
				return 1.0f - easingFunc( 0, 1, normalTime );
			}
		}

		private void	_BackupTargetTransform()
		{
			if ( _targetTransform == null )
			{
				return;
			}
			
			// Saved once per shake; each frame writes from this base, so other moves of the target
			// during a shake are overwritten.
			_oldPosition = _targetTransform.localPosition;
		}
		
		private void	_RestoreTargetTransform()
		{
			_targetTransform.localPosition = _oldPosition;
		}
	}
}
