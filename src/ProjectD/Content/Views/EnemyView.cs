/*
 * Drives an enemy's on-screen body, built from a Spine skeleton plus four required helpers for
 * faces, flashes, slithering and one-shot animations. TryPrepare must run first: it stores the
 * Spine path, body scale and animation prefix and derives every animation name. SyncLoad, or
 * AsyncLoad which wraps it, then loads the skeleton asset, sizes the shadow and sets up the
 * pivots. After that, the movement, hit, knockdown and death methods switch animations on track 0,
 * while Update blinks the eyes and copies TopPivot's height onto HeightPivot every frame.
 */
using UnityEngine;
using System.IO;
using System.Collections;
using System.Collections.Generic;

using Spine.Unity;
using Telreto;
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Content.Types;
using Telreto.ProjectD.Functors;
using Telreto.ProjectD.Content.Tables;
using Telreto.ProjectD.Framework.Configs;
using Telreto.Tools;

namespace Telreto.ProjectD.Content.Views
{
	[RequireComponent(typeof(SpineFaceHelper))]
	[RequireComponent(typeof(SpineGlitter))]
	[RequireComponent(typeof(Slitherer))]
	[RequireComponent(typeof(AniExtensioner))]
	public class EnemyView : BaseBehaviour
	{
		/// <summary>
		/// Assigned to the skeleton's timeScale on load, so its animations play at double speed.
		/// </summary>
		private const float DEFAULT_SPINE_TIME_SCALE = 2f;
		

		/// <summary>
		/// The death blink toggles visibility every 0.05 s for 2.5 s in total, which is about 50
		/// toggles.
		/// </summary>
		private const float DYING_BLINK_INTERVAL = 0.05f;
		private const float DYING_BLINK_DURATION = 2.5f;

		private const float INVINCIBLE_BLINK_INTERVAL = 0.05f;


		[SerializeField]
		private Transform _jumpRootTransform = null;

		private Transform _topPivotTransform = null;
		
		[SerializeField]
		private Transform _bodyPivotTransform;

		[SerializeField]
		private Transform _footPivotTransform;

		[SerializeField]
		public Transform CenterPivotTransform = null;

		[SerializeField]
		private Transform _weaponPivotTransform = null;

		[HideInInspector]
		public Transform HeightPivotTransform = null;

		[SerializeField]
		private SkeletonAnimation _skelAni = null;

		[SerializeField]
		private GameObject _shadowQuad = null;

		public Vector3 CenterWorldPos
		{
			get
			{
				if (CenterPivotTransform == null)
					return Vector3.zero;

				return CenterPivotTransform.position;
			}
		}


		private Slitherer _slitherer;
		private SpineGlitter _glitter;
		private SpineFaceHelper _faceHelper;
		private AniExtensioner _aniExtensioner;

		
		private bool _isMoving = false;
		private float _invincibleDuration = 0f;


		#region Spine Path & Prefix

		private string _spinePath = string.Empty;
		private string _spineAniPrefix = string.Empty;

		private Vector3 _bodyScale = Vector3.one;
		private bool _isRightDirection = true;
		#endregion
	

		#region AnimationName

		private string _waitingAniName = string.Empty;
		private string _movingAniName = string.Empty;
		private string _winningAniName = string.Empty;
		private string _dyingAniName = string.Empty;
		private string _tiredAniName = string.Empty;

		Dictionary<AttackType, string> _hitAniNameDict = new Dictionary<AttackType, string>();
		
		#endregion

		/// <summary>
		/// Maps each face type to an attachment name. PlayFace indexes this map with the face
		/// table's type, so a type missing here throws KeyNotFoundException.
		/// </summary>
		Dictionary<RunnerFaceType, string> _faceToAttachment = new Dictionary<RunnerFaceType, string>
		{
			{RunnerFaceType.Normal, "face01" },
			{RunnerFaceType.ClosingEyes, "face02" },
			{RunnerFaceType.Smiling, "face03" },
			{RunnerFaceType.Pained, "face04" },
			{RunnerFaceType.Angry, "face05" },
			{RunnerFaceType.Feared, "face06" },
		};
		

		#region Face
		/// <summary>
		/// The number of seconds between blink attempts; a new wait is drawn from this range after
		/// each attempt.
		/// </summary>
		private Rangef EYE_BLINK_INTERVAL = new Rangef(1.5f, 2.5f);
		private float _eyeBlinkCoolTime = 0f;
		#endregion


		#region

		private Vector3 _originShadowQuadScale = new Vector3(2f, 0.666f, 0.666f);

		#endregion
       
		
		//-----------------------------------------------------
        // Base
        //-----------------------------------------------------
        #region Base
		protected override void _OnAwake()
		{
			_faceHelper = GetComponent<SpineFaceHelper>();
			_glitter = GetComponent<SpineGlitter>();
			_slitherer = GetComponent<Slitherer>();
			_aniExtensioner = GetComponent<AniExtensioner>();
			
			if (_shadowQuad != null)
			{
				// The scale is captured once, before any SyncLoad rescales the shadow, so repeated
				// loads scale from the prefab size instead of compounding.
				_originShadowQuadScale = _shadowQuad.transform.localScale;
			}
		}

		private void Update()
		{
			_UpdateEyeBlink();
			_UpdateHeightPivotTransform();
		}


		/// <summary>
		/// Clears what a previous use left behind (jump height, anything parented to the foot
		/// pivot, the hidden shadow, the moving flag), then stores the new settings. It loads
		/// nothing, since SyncLoad does that, and it always returns true.
		/// </summary>
		public bool TryPrepare(string spineFileName, Vector3 bodyScale, string spineAniPrefix)
		{
			SetJumpHeight(0f);

			// Destroy is deferred to the end of the frame, so iterating the children while
			// destroying them skips none.
			foreach (Transform children in _footPivotTransform)
			{
				Destroy(children.gameObject);
			}
			_shadowQuad.gameObject.SetActive(true);
			_isMoving = false;

			_spinePath = StaticSingleton<AppConfig>.Instance.GetSpinePath(spineFileName);

			_bodyScale = bodyScale;
			_spineAniPrefix = spineAniPrefix;

			_PrepareAnimationNames();
			return true;
        }

		/// <summary>
		/// The Clear is needed because Dictionary.Add throws on a key that is already present when
		/// the enemy is prepared again.
		/// </summary>
		private void _PrepareAnimationNames()
		{
			_waitingAniName = _GetSpineAnimationName("waiting_1");
			_movingAniName = _GetSpineAnimationName("moving_1");
			_winningAniName = _GetSpineAnimationName("clearing_1");

			_dyingAniName = _GetStateAnimationName("dying_1");
			_tiredAniName = _GetStateAnimationName("tired_1");

			_hitAniNameDict.Clear();
			_hitAniNameDict.Add(AttackType.DEFAULT, _GetStateAnimationName("hit_1"));
			_hitAniNameDict.Add(AttackType.SKILL, _GetStateAnimationName("hit_back_1"));
			_hitAniNameDict.Add(AttackType.UP, _GetStateAnimationName("hit_up_1"));
			_hitAniNameDict.Add(AttackType.DOWN, _GetStateAnimationName("hit_down_1"));
		}
							 
		private string _GetSpineAnimationName(string aniSubName)
		{
			return _spineAniPrefix + aniSubName;
		}

		/// <summary>
		/// State animations use only the prefix text before the first underscore. Example: prefix
		/// "boss_a_" gives "boss_state_hit_1", while _GetSpineAnimationName("waiting_1") gives
		/// "boss_a_waiting_1". A prefix with no underscore is used whole.
		/// </summary>
		private string _GetStateAnimationName(string aniSubName)
		{
			string firstAniPrefix = _spineAniPrefix.Split('_')[0];
			return  firstAniPrefix + "_state_" + aniSubName;
		}

		public IEnumerator AsyncLoad()
		{
			SyncLoad();
			yield return null;
		}

		public void SyncLoad()
		{
			if (_faceToAttachment != null)
			{
				string attachmentName = _faceToAttachment[RunnerFaceType.Normal];
				_faceHelper.DefaultAttachmentName = attachmentName;
			}
			// A failed load is ignored, and the rest of the setup still runs.
			if (!_TryLoadBodySpine(_spinePath)) { }
						
			if (_shadowQuad != null)
			{
				// Example: a prefab scale of (2, 0.666, 0.666) with a body x scale of 1.5 gives
				// (3, 0.999, 0.999).
				_shadowQuad.transform.localScale = _originShadowQuadScale * _bodyScale.x;
			}

			if (_skelAni != null)
				_skelAni.gameObject.SetActive(true);

			// The pivot is created only once, so repeated loads reuse it.
			if (HeightPivotTransform == null)
			{
				HeightPivotTransform = new GameObject("HeightPivot").transform;
				HeightPivotTransform.parent = _jumpRootTransform;
			}

			_topPivotTransform = _jumpRootTransform.FindChild("TopPivot");
		}


		private bool _TryLoadBodySpine(string spinePath)
		{
			if (_skelAni == null)
				return false;

			SkeletonDataAsset asset;
			if (!BehaviourSingleton<ResourceManager>.Instance.TryLoadSpineAsset(spinePath, out asset))
				return false;

			_skelAni.transform.localScale = (_bodyScale * 0.01f);
			_skelAni.transform.localPosition = Vector3.zero;	// 높이까지 달라질 필요는 없을 것 같으니 zero로..
			_skelAni.skeletonDataAsset = asset;
			_skelAni.timeScale = DEFAULT_SPINE_TIME_SCALE;
			_skelAni.AnimationName = string.Empty;
			Sync();

			_skelAni.gameObject.SetActive(false);
			return true;
		}

		/// <summary>
		/// Resets the skeleton and every active DynamicSpineBoneBinder beneath this object, then
		/// reapplies the facing direction to the reset skeleton.
		/// </summary>
		public void Sync()
		{
			if (_skelAni == null)
				return;

			_skelAni.Reset();

			DynamicSpineBoneBinder[] boneBinders = transform.GetComponentsInChildren<DynamicSpineBoneBinder>();
			foreach (var binder in boneBinders)
			{
				binder.Reset();
			}

			_SyncFrontDirection();
		}
		
		public void StartMoving()
		{
			if (_skelAni == null)
				return;
			
			_SyncFrontDirection();

			// The direction is synced even when the enemy is already moving, so a ChangeDirection
			// still takes effect; only the animation restart is skipped.
			if (_isMoving)
				return;
			_isMoving = true;

			// If track 0 is already on the moving animation, it keeps playing from where it is and
			// the AniExtensioner hold is not reset.
			var entry = _skelAni.state.GetCurrent(0);
			if (entry != null && entry.Animation.name == _movingAniName)
			{
                _slitherer.SetMoveAniName(_movingAniName);
                return;
			}
			_skelAni.state.SetAnimation(0, _movingAniName, true);
			_slitherer.SetMoveAniName(_movingAniName);
			_aniExtensioner.ResetHold();
		}

		public void ChangeDirection(bool right)
		{
			_isRightDirection = right;
			_SyncFrontDirection();
		}

		private void _SyncFrontDirection()
		{
			if (_skelAni == null)
				return;
			if (_skelAni.skeleton == null)
				return;

			_skelAni.skeleton.FlipX = !_isRightDirection;
		}

		public void StopMoving()
		{
			if (_skelAni == null)
				return;

			_SyncFrontDirection();

			_isMoving = false;
			_skelAni.state.SetAnimation(0, _waitingAniName, true);
		}

		/// <summary>
		/// Tries the name as given first, then with the prefix added. Example: with prefix
		/// "boss_a_", "moving_1" is not found as is and resolves to "boss_a_moving_1". Returns
		/// false with an empty name when neither exists.
		/// </summary>
		private bool _TryGetAnimationFullName(string aniSubName, out string aniName)
		{
			var animation = _skelAni.state.Data.SkeletonData.FindAnimation(aniSubName);
			if (animation != null)
			{
				aniName = aniSubName;
				return true;
			}

			string fullName = _GetSpineAnimationName(aniSubName);
			animation = _skelAni.state.Data.SkeletonData.FindAnimation(fullName);
			if (animation != null)
			{
				aniName = fullName;
				return true;
			}

			aniName = string.Empty;
			return false;
		}

		public void HitAttack(AttackType attackType, Vector3 attackVec)
		{
			_slitherer.SetAttackDirection(attackVec);
			_slitherer.StartSlithering();

            _glitter.StartFlash(3);

			// Only DEFAULT, SKILL, UP and DOWN have entries; other attack types still slither and
			// flash, but play no hit animation.
			if (_hitAniNameDict.ContainsKey(attackType))
			{
				_aniExtensioner.SetMomentAniName(_hitAniNameDict[attackType]);
				_aniExtensioner.SetWaitingAnimation(_waitingAniName);
				_aniExtensioner.StartMomentView();
			}
		}

		public void SetJumpHeight(float jumpHeight)
		{
			var pos = _jumpRootTransform.localPosition;
			pos.y = jumpHeight;
			_jumpRootTransform.localPosition = pos;

		}
        
		public void HitKnockdown()
		{
			_isMoving = false;

			_skelAni.state.SetAnimation(0, _dyingAniName, false);
     		_slitherer.SetPlayAniName(_dyingAniName);
            _aniExtensioner.ResetHold();
		}

		public void Die()
		{
			if (_skelAni == null)
				return;

			_isMoving = false;
	
			StartCoroutine(_OnDying());
		}

		/// <summary>
		/// The flag is true when the current animation name is null or differs from the dying name.
		/// In that case the dying animation starts and the routine waits 1.5 s; if it is already
		/// current, the wait is only 0.2 s. Either way the shadow is hidden at once, and then the
		/// skeleton blinks.
		/// </summary>
		private IEnumerator _OnDying()
		{
			if (_skelAni == null)
				yield break;

			bool isPlayingDying = false;
			if (_skelAni.AnimationName == null)
				isPlayingDying = true;
			else if (!_skelAni.AnimationName.Equals(_dyingAniName))
				isPlayingDying = true;
			
			
			if (_shadowQuad != null)
			{
				_shadowQuad.SetActive(false);
			}

			if (isPlayingDying)
			{
				_skelAni.state.SetAnimation(0, _dyingAniName, false);
				_aniExtensioner.ResetHold();

				float dyingAniDuration = 1.5f;
				yield return BehaviourSingleton<TimeManager>.Instance.WaitForTimeSpan(dyingAniDuration);
			}
			else
			{
				yield return BehaviourSingleton<TimeManager>.Instance.WaitForTimeSpan(0.2f);
			}
			
			
			float blinkDuration = DYING_BLINK_DURATION;
			bool show = false;
			while (blinkDuration > 0f)
			{
				_skelAni.transform.gameObject.SetActive(show);
				
				show = !show;
				blinkDuration -= DYING_BLINK_INTERVAL;

				yield return BehaviourSingleton<TimeManager>.Instance.WaitForTimeSpan(DYING_BLINK_INTERVAL);
			}
		}

		//-----------------------------------------------------
		// Face
		//-----------------------------------------------------
		#region Face
		public void PlayFace(string faceId, bool forced = false)
		{
			if (_faceToAttachment == null)
				return;

			// Looks up the face ID and plays the mapped attachment for the spec's duration; a
			// missing table or an unknown ID does nothing.
			var faceTable = StaticSingleton<RunGameTableManager>.Instance.RunnerFaceTable;
			if (faceTable != null)
			{
				var faceSpec = faceTable.GetFace(faceId);

				if (faceSpec != null)
				{
					string attachmentName = _faceToAttachment[faceSpec.FaceType];
					_faceHelper.PlayFace(attachmentName, faceSpec.duration, forced);
				}
			}
		}

		public bool IsFacePlaying()
		{
			return _faceHelper.IsPlaying;
		}

		#endregion
		#endregion

		#region

		/// <summary>
		/// Only y is copied from TopPivot; x and z of the height pivot stay at zero.
		/// </summary>
		private void _UpdateHeightPivotTransform()
		{
			if (HeightPivotTransform != null)
			{
				_heightPivotLocalPos.y = _topPivotTransform.localPosition.y;
				HeightPivotTransform.localPosition = _heightPivotLocalPos;
			}
		}

		private Vector3 _heightPivotLocalPos = Vector3.zero;

        /// <summary>
        /// Counts the cooldown down by frame time; it starts at zero, so the first Update already
        /// tries a blink. When the cooldown runs out, a blink plays unless another face is playing,
        /// and the cooldown is refilled either way, so a busy face skips that blink rather than
        /// delaying it.
        /// </summary>
        private void _UpdateEyeBlink()
        {
            if (_faceHelper == null)
                return;

            _eyeBlinkCoolTime -= Time.deltaTime;
            if (_eyeBlinkCoolTime < 0f)
            {
                if (!_faceHelper.IsPlaying)
                {
                    PlayFace("eye_blink");
                }
                _eyeBlinkCoolTime = EYE_BLINK_INTERVAL.GetRandomValue();
            }
        }
        #endregion

		private void _ChangeLayer(Transform targetTransform, string layerName)
		{
			int layer = LayerMask.NameToLayer(layerName);
			// The true argument includes inactive children, and the target itself is in the
			// result, so it changes layer too.
			Transform[] transforms = targetTransform.GetComponentsInChildren<Transform>(true);

			foreach (Transform child in transforms)
			{
				child.gameObject.layer = layer;
			}
		}
	}
}
