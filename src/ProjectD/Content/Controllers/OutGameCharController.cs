/*
 * Drives one lobby character drawn with a Spine skeleton. It moves the parent chunk transform
 * along local x and plays idle, walk or run loops. It also plays blink and mood faces through
 * SpineFaceHelper. Call BindCharacter before Prepare: Prepare loads the skeleton from the bound
 * exterior proto and creates the face helper, which Update needs every frame. An optional patrol
 * coroutine walks to a point and back, over and over, using the same StartMove path.
 */
using System.Collections.Generic;
using Telreto.ProjectD.Framework;
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Framework.Tables;
using Telreto.ProjectD.Framework.Types;
using UnityEngine;

namespace Telreto.ProjectD.Content.Controllers
{
	public class OutGameCharController : BaseBehaviour
	{
		/// <summary>
		/// Every move reads and moves this parent transform, not the character's own transform.
		/// </summary>
		Transform _cachedChunkTransform;
		CharExteriorProto _charExtProto;
		SkeletonAnimation _skelAni;
		/// <summary>
		/// Scale captured in _OnAwake, so body scaling is always applied to the original scale and
		/// never compounds.
		/// </summary>
		Vector3 _skelDefaultScale = Vector3.zero;

		bool _isMoving = false;
		float _targetPosition;
		bool _isRight = false;

		[SerializeField]
		bool _isRun = false;

		SpineFaceHelper _faceHelper;
		float _eyeBlinkCoolTime; 
		float _feelingTimer;
		string _feeling = "normal";
		float _feelingInterval = 10.0f;
		/// <summary>
		/// "normal" is listed twice, so a patrol cycle picks it 2 times in 5, and each other mood 1
		/// in 5.
		/// </summary>
		string[] _feelings = new string[] { "angry", "normal", "feared", "happy", "normal" };

		[SerializeField]
		float _patrolPosition;
		float _initialPosition;
		[SerializeField]
		float _patrolArriveDelay = 5.0f;
		[SerializeField]
		float _cycleDelay = 3.0f;

		/// <summary>
		/// Speed used by Update, so changing IsRun mid-move changes the speed from the next frame.
		/// </summary>
		float _moveSpeed
		{
			get
			{
				if (IsRun == true)
					return RunSpeed;
				return WalkSpeed;
			}
		}

		public Transform CachedChunkTransform
		{
			get
			{
				if (_cachedChunkTransform == null)
					_cachedChunkTransform = transform.parent;
				return _cachedChunkTransform;
			}
		}

		public void BindCharacter(string charID)
		{
			var charTable = BehaviourSingleton<TableManager>.Instance.CharacterTable;
			CharacterProto charProto;
			if (charTable.TryGetCharacterProto(charID, out charProto) == true)
			{
				_charExtProto = charProto.ExteriorProto;
			}
		}

		/// <summary>
		/// IsRun syncs the animation at once; the speeds are set after the patrol starts, but the
		/// first step only happens in a later Update.
		/// </summary>
		public void ApplyPreset(OutGameCharPreset preset)
		{
			IsRun = preset.Run;
			// The preset's patrol always uses 3 s delays, replacing the serialized delay values.
			if (preset.AutoPatrol == true)
				_SetAutoPatrol(preset.PatrolTargetPosition, 3.0f, 3.0f);
			WalkSpeed = preset.WalkSpeed;
			RunSpeed = preset.RunSpeed;
		}

		/// <summary>
		/// An unknown faceId does nothing. The face type is mapped through the AppConfig
		/// dictionary, whose indexer throws if that type has no attachment.
		/// </summary>
		public void PlayFace(string faceId, bool forced = false)
		{
			var mapFaceType = StaticSingleton<AppConfig>.Instance.FaceToAttachement;
			var mrTable = BehaviourSingleton<TableManager>.Instance.CharacterFaceTable;
			var faceInTable = mrTable.GetFace(faceId);
			if (faceInTable != null)
			{
				var attachment = mapFaceType[faceInTable.FaceType];
				_faceHelper.PlayFace(attachment, faceInTable.duration, forced);
			}
		}

		public bool IsRun
		{
			get
			{
				return _isRun;
			}
			set
			{
				_isRun = value;
				_SyncAnimation();
			}
		}

		public float WalkSpeed
		{
			get;
			set;
		}

		public float RunSpeed
		{
			get;
			set;
		}

		protected override void _OnAwake()
		{
			_skelDefaultScale = transform.localScale;
		}

		/// <summary>
		/// Needs BindCharacter first; without an exterior proto the skeleton is not loaded and the
		/// face helper gets no skeleton.
		/// </summary>
		public void Prepare()
		{
			if (_TryPrepareCharacterSpine() == false)
			{
			}

			_faceHelper = gameObject.AddComponent<SpineFaceHelper>();
			_faceHelper.Init("face",
			StaticSingleton<AppConfig>.Instance.FaceToAttachement[CharacterFaceType.Normal],
							 _skelAni);
		}

		bool _TryPrepareCharacterSpine()
		{
			if (_charExtProto == null)
				return false;

			var spineFilePath = _charExtProto.SpineFilePath;
			var skelAni = this.GetOrAddComponent<SkeletonAnimation>();

			SkeletonDataAsset skeletonData;
			if (BehaviourSingleton<ResourceManager>.Instance.TryLoadSpineAsset(spineFilePath, out skeletonData) == false)
				return false;

			skelAni.timeScale = StaticSingleton<AppConfig>.Instance.DefaultSpineTimeScale;
			skelAni.skeletonDataAsset = skeletonData;

			skelAni.Reset();

			_skelAni = skelAni;

			// Multiplies component-wise: a default scale of (1,1,1) and a BodyScale of (1.2,1.2,1)
			// give (1.2,1.2,1).
			transform.localScale = Vector3.Scale(_skelDefaultScale, _charExtProto.BodyScale);

			_SyncAnimation();

			return true;
		}

		/// <summary>
		/// The move is relative to the current local x: at x 2, a distance of -3 targets -1, facing
		/// left.
		/// </summary>
		public void StartMoveDistance(float distance)
		{
			_isMoving = true;
            _isRight = distance > 0;
            _targetPosition = CachedChunkTransform.localPosition.x + distance;
			_SyncAnimation();
        }

		public void StartMove(float position, bool Instant = false)
		{
			// An instant move sets the world x, while normal moves compare and target the local x.
			if (Instant)
			{
				var targetPos = CachedChunkTransform.position;
				targetPos.x = position;
				CachedChunkTransform.position = targetPos;
				StopMove();
				return;
			}
			_isMoving = true;
			_isRight = CachedChunkTransform.localPosition.x < position;
			_targetPosition = position;
			_SyncAnimation();
		}

		public void StopMove()
		{
			_isMoving = false;
			_SyncAnimation();
		}

		void _SyncDirection(bool isRight)
		{
			if (CachedChunkTransform == null)
				return;

			_skelAni.skeleton.FlipX = !isRight;
		}

		/// <summary>
		/// Track 0 loops the idle clip when stopped, or the run or walk clip when moving. The
		/// facing is flipped only while moving, so a stop keeps the last direction.
		/// </summary>
		void _SyncAnimation()
		{
			if (_skelAni == null)
				return;

			if (_isMoving == false)
			{
				var animationName = _charExtProto.GetCommonAnimationName("waiting_1");
				_skelAni.state.SetAnimation(0, animationName, true);
			}
			else
			{
				if (IsRun == true)
					_skelAni.state.SetAnimation(0, _charExtProto.MovingAnimationName, true);
				else
					_skelAni.state.SetAnimation(0, _charExtProto.WalkingAnimationName, true);

				_SyncDirection(_isRight);
			}
		}

		void Update()
		{
			_UpdateEyeBlink();

			// Only blinking runs while standing still; feeling faces advance only while moving.
			if (_isMoving == false)
				return;
			
			// The arrival check runs before this frame's step, so the frame that stops still takes
			// one last step.
			var currPos = CachedChunkTransform.localPosition.x;
			if (_isRight == true)
			{
				if (_targetPosition < currPos)
				{
					StopMove();
				}
			}
			else
			{
				if (currPos < _targetPosition)
				{
					StopMove();
				}
			}

			// Each frame moves speed times deltaTime: at speed 2 and 0.016 s, that is 0.032 units.
			if (_isRight == true)
				CachedChunkTransform.Translate(Vector3.right * this._moveSpeed * Time.deltaTime, Space.Self);
			else
				CachedChunkTransform.Translate(Vector3.left * this._moveSpeed * Time.deltaTime, Space.Self);

			_UpdateFeelingFace();
		}

		/// <summary>
		/// The cooldown starts at zero, so the first Update blinks. A blink is skipped while
		/// another face plays, but the cooldown still resets to a random configured interval.
		/// </summary>
		void _UpdateEyeBlink()
		{
			_eyeBlinkCoolTime -= Time.deltaTime;
			if (_eyeBlinkCoolTime < 0.0f)
			{
				if (_faceHelper.IsPlaying == false)
				{
					PlayFace("eye_blink");
				}
				var appConfig = StaticSingleton<AppConfig>.Instance;
				_eyeBlinkCoolTime = appConfig.EyeBlinkInterval.GetRandomValue();
			}
		}

		/// <summary>
		/// The timer also starts at zero, so the first moving frame forces the current mood face.
		/// After that it repeats every 10 s of movement.
		/// </summary>
		void _UpdateFeelingFace()
		{
			_feelingTimer -= Time.deltaTime;
			if (_feelingTimer < 0.0f)
			{
				PlayFace("main_" + _feeling, true);
				_feelingTimer = _feelingInterval;
			}
		}

		void _SetAutoPatrol(float patrolPos, float arriveDelay, float cycleDelay)
		{
			_initialPosition = CachedChunkTransform.localPosition.x;
			_patrolPosition = patrolPos;
			_patrolArriveDelay = arriveDelay;
			_cycleDelay = cycleDelay;
			StartCoroutine(_AsyncAutoPatrol());
		}

		/// <summary>
		/// One patrol cycle: pick a mood, walk to the patrol point, wait, walk back, wait, then
		/// start a fresh coroutine and end this one. Any StopMove call, not only arrival, ends a
		/// wait loop early.
		/// </summary>
		System.Collections.IEnumerator _AsyncAutoPatrol()
		{
			var timeMgr = BehaviourSingleton<TimeManager>.Instance;

			var rnd = new System.Random();
			_feeling = _feelings[rnd.Next() % _feelings.Length];

			StartMove(_patrolPosition);
			while (true)
			{
				if (_isMoving == false)
					break;
				yield return null;
			}

			yield return timeMgr.WaitForTimeSpan(_patrolArriveDelay);

			StartMove(_initialPosition);
			while (true)
			{
				if (_isMoving == false)
					break;
				yield return null;
			}

			yield return timeMgr.WaitForTimeSpan(_cycleDelay);
			StartCoroutine(_AsyncAutoPatrol());
		}
	}
}
