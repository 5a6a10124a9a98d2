/*
 * Moves a transform's local position from where it is toward a target over time, eased by a chosen
 * curve. A Try setter fixes the start, target, speed and duration. TryUpdatePosition, called once
 * per frame, advances a 0-to-1 progress using TimeManager's frame delta until it snaps to the
 * target and returns false. A class-wide tolerance lets the setters refuse moves too short to
 * matter.
 */
using UnityEngine;
using Telreto.ProjectD.Framework.Types;

namespace Telreto.ProjectD.Framework.Tweeners
{
	public class PositionTweener : BaseBehaviour
	{
		/// <summary>
		/// Stored squared so the setters can compare against sqrMagnitude without a square root.
		/// With a tolerance of 0.1, moves shorter than 0.1 units are refused.
		/// </summary>
		private static float _errorSqrTolerance = 0;
		public static void SetErrorTolerance(float tolerance)
		{
			_errorSqrTolerance = tolerance * tolerance;
		}
		
		Transform _cachedTransform;
        public Vector3 TargetDirection { get { return _targetDir; } }
        
        Vector3 _targetPos = Vector3.zero;
		Vector3 _sourcePos = Vector3.zero;
        Vector3 _targetDir = Vector3.zero;

		float _dist;
		float _speed;
        float _duration;
        float _progress;
        float _progressTimeScale;
        
        EasingType _easingType = EasingType.Linear;
        EasingHelper.EasingFunction _easingFunc;

		public Transform CachedTransform
		{
			get { return _cachedTransform; }
		}

		protected override void _OnAwake()
		{
			// Cached once on awake. Every other method uses it, so they rely on _OnAwake having
			// run.
			_cachedTransform = transform;
		}

		public void SetPosition(Vector3 pos)
		{
			_cachedTransform.localPosition = pos;
		}
		
		public bool TrySetTargetPositionWithSpeed(Vector3 targetPos, float speed, EasingType easingType)
		{
			Vector3 sourcePos = _cachedTransform.localPosition;
			
			Vector3 v = targetPos - sourcePos;
			float sqrMag = v.sqrMagnitude;
			// A refused move leaves the previous tween state untouched.
			if(sqrMag < _errorSqrTolerance)
			{
				return false;
			}

			_targetDir = v.normalized;
			_targetPos = targetPos;
			_sourcePos = sourcePos;
			
			_speed = speed;
			
			_dist = Mathf.Sqrt(sqrMag);
			// Progress per second is speed over distance: 10 units at speed 5 gives 0.5 per second
			// and a duration of 2 seconds.
			_progressTimeScale = _speed / _dist;
			_duration = 1.0f / _progressTimeScale;
			
			_progress = 0f;
			_easingType = easingType;
			_easingFunc = EasingHelper.GetEasingFunction(_easingType);
			return true;
		}
		
		public bool TrySetTargetPositionWithDuration(Vector3 targetPos, float duration, EasingType easingType)
		{
			Vector3 sourcePos = _cachedTransform.localPosition;
			
			Vector3 v = targetPos - sourcePos;
			float sqrMag = v.sqrMagnitude;
			if(sqrMag < _errorSqrTolerance)
			{
				return false;
			}
			
			_targetDir = v.normalized;
			_targetPos = targetPos;
			_sourcePos = sourcePos;
			
			_duration = duration;
			_dist = Mathf.Sqrt(sqrMag);
			// Here the duration drives the rate: 2 seconds gives 0.5 per second, and over 10 units
			// the derived speed is 5.
			_progressTimeScale = 1.0f / _duration;
			_speed = _progressTimeScale * _dist;
			
			_progress = 0f;
			_easingType = easingType;
			_easingFunc = EasingHelper.GetEasingFunction(_easingType);
			return true;
		}
		
		public void UpdateTargetPosition(Vector3 targetPos)
		{
			// Only the end point moves. Start, progress, speed and TargetDirection keep their old
			// values, so the rest of the tween blends toward the new point on the original
			// schedule.
			_targetPos = targetPos;
		}
		
		public bool TryUpdatePosition(out Vector3 outPos)
		{
			float step = BehaviourSingleton<TimeManager>.Instance.GetFrameTimeDelta();
			_progress += _progressTimeScale * step;

			if(_progress < 1f)
			{
				// Eased fraction of the path, used to blend start and target. For example,
				// progress 0.3 with linear easing gives 70% start plus 30% target.
				float delta = _easingFunc(0f, 1f, _progress);

				Vector3 newPos = _sourcePos * (1f - delta);
				newPos += _targetPos * delta;

                _cachedTransform.localPosition = newPos;
				outPos = newPos;
				return true;
			}
            else
			{
				// Clamped and snapped so the last frame lands exactly on the target however far
				// progress overshot. The false return tells the caller the tween is done.
				_progress = 1f;
				_cachedTransform.localPosition = _targetPos;
				outPos = _targetPos;
				return false;
			}
		}
	}
}
