/*
 * Presents one battle character in Unity: it loads a Spine skeleton body, shadow and team footing,
 * and then plays animations that follow the bound CharacterModel's state (moving, stopping,
 * skills, conditions, hits, dying, winning). BindCharacterProto, BindCharacterModel and _OnAwake
 * must run before AsyncLoad and Sync, because those read CharacterProto, CharacterModel and
 * _cachedTransform. AsyncLoad assigns the skeleton but leaves it inactive; Sync later activates
 * it, resets it, starts the idle loop and subscribes the Spine event handler. Spine events are
 * routed to trail or projectile callbacks, or else to the bound skill or general listener. Each
 * frame, Update drives eye blinks through the face helper and reports the character's viewport
 * position to the bound BoardController.
 */
using Telreto.ProjectD.Functors;
using Telreto.Tools;
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Tables;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Framework.States;
using Telreto.ProjectD.Framework.Types;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Telreto.ProjectD.Framework.Views
{
    /// <summary>
    /// Overrides the ActorView hooks for awake, loading, sync, moving and the top and body pivots.
    /// It shares _skelAni, _isMoving and _isPlayingSkillAni across the animation methods, so an
    /// animation started by one method can be replaced by the next call on track 0.
    /// </summary>
    public class CharacterView : ActorView
    {
        /// <summary>
        /// Receives the flash, highlight, outline and inner-colour calls; Sync initialises its
        /// colours from whether the team is human.
        /// </summary>
        [SerializeField]
        private SpineGlitter _glitter;
        /// <summary>
        /// Is told the attack direction and slither start on Hit, and the name of each moving or
        /// played animation.
        /// </summary>
        [SerializeField]
        private Slitherer _slitherer;
        /// <summary>
        /// Its BoneName is set from the exterior proto's trail bone name when the body Spine loads.
        /// </summary>
        [SerializeField]
        private DynamicSpineBoneBinder _weaponSpineBoneBinder;
        [SerializeField]
        private DynamicSpineBoneBinder _movingSpineBoneBinder;
        /// <summary>
        /// SetSkeletonEnable reads the SkeletonAnimation from this renderer's object;
        /// ShowBodyRenderer and SetHighlightLayer also act on it.
        /// </summary>
        [SerializeField]
        private MeshRenderer _bodyRenderer;
        /// <summary>
        /// Cloned at most once under the character, as the body fallback when no Spine body synced
        /// and primitives are enabled in config.
        /// </summary>
        [SerializeField]
        private GameObject _bodyPrimitivePrefab;
        /// <summary>
        /// Cloned at most once and scaled to the default attack's castable range.
        /// </summary>
        [SerializeField]
        private GameObject _castablePrimitivePrefab;
        [SerializeField]
        private SpineFaceHelper _faceHelper;
        [SerializeField]
        private AniExtensioner _aniExtensioner;
        /// <summary>
        /// Both primitive transforms stay null until their prefab is first cloned, and are then
        /// reused on later Syncs.
        /// </summary>
        private Transform _bodyPrimitiveTransform;
        private Transform _castablePrimitiveTransform;
        /// <summary>
        /// Set in _OnAwake; every FindChild lookup in this class goes through it.
        /// </summary>
        private Transform _cachedTransform;
        /// <summary>
        /// Stays null until TryLoadFooting succeeds; SetFootingAble checks for null before using
        /// it.
        /// </summary>
        private Transform _footingTransform;
        /// <summary>
        /// Copied from AppConfig in AsyncLoad, or lazily by PlayFace if a face is requested before
        /// loading.
        /// </summary>
        private Dictionary<CharacterFaceType, string> _faceToAttachment;
        private EffectManager _effectManager;
        private BoardController _boardController;

        /// <summary>
        /// Assigned only by _TryLoadBodySpine. Several methods return early when it is null, but
        /// TryFindBone, SetSkelAniTimeScale, the duration and name lookups and PlaySkillAnimation
        /// use it directly, so they need a loaded body.
        /// </summary>
        [SerializeField]
        [HideInInspector]
        private SkeletonAnimation _skelAni;
        /// <summary>
        /// When set, it replaces _DefaultTrailShowCallback for "trail_show" events and receives the
        /// event's integer value.
        /// </summary>
        public _OnAniEventCallback TrailCallBack;
        /// <summary>
        /// When set, it replaces _DefaultProjectileCallback for events whose name starts with
        /// "projectile_show".
        /// </summary>
        public _OnAniEventCallback ProjectileCallBack;
        /// <summary>
        /// Set by PlaySkillAnimation and cleared by the next End event on the animation state.
        /// </summary>
        private bool _isPlayingSkillAni;
        /// <summary>
        /// Stays white until Sync converts the team ID.
        /// </summary>
        private Color _teamColor = Color.white;
        /// <summary>
        /// A second StartMoving while this is true only resyncs facing. StopMoving and every Play
        /// method clear it.
        /// </summary>
        private bool _isMoving;
        /// <summary>
        /// Starts at 0, so the first Update already drops below zero and tries a blink.
        /// </summary>
        private float _eyeBlinkCoolTime;
        public Renderer BodyRenderer
        {
            get
            {
                return _bodyRenderer;
            }
        }

        /// <summary>
        /// General listener for Spine events that are not trail, projectile or skill-trail events.
        /// </summary>
        private SpineEvent _onSpineEventRaised;
        /// <summary>
        /// Skill listener; while bound, it takes these events in place of the general listener.
        /// </summary>
        private SpineEvent _onSkillSpineEventRaised;
        /// <summary>
        /// Filled lazily by _renderCamera.
        /// </summary>
        private Camera _cachedRenderCamera;

        public void BindEffectManager(EffectManager effectManager)
        {
            _effectManager = effectManager;
        }


        /// <summary>
        /// Builds an EffectModel tied to this transform, the actor's object ID and the body scale,
        /// and queues it on the effect manager. Without a bound manager or with an empty ID it does
        /// nothing. Facing is right only when FrontDirection.x &gt; 0, so x = 0 faces left.
        /// </summary>
        public void MakeEffectByID(string effectID)
        {
            if (_effectManager == null) { return; }
            if (string.IsNullOrEmpty(effectID)) { return; }

            bool frontIsRight = (CharacterModel.FrontDirection.x > 0);
            EffectModel model = new EffectModel();
            model.MakeObjectID(effectID);
            model.BindTargetTransform(this.transform);
            model.BindActorObjectID(ActorModel.ObjectID);
            model.SetDeltaPositionScale(BodyScale);
            model.InitFrontDirection(frontIsRight ? Vector3.right : Vector3.left);
            _effectManager.AsyncAddEffect(model);
        }

        /// <summary>
        /// Same construction as the single-argument overload, plus a looping duration.
        /// </summary>
        public void MakeEffectByID(string effectID, float duration)
        {
            if (_effectManager == null) { return; }
            if (string.IsNullOrEmpty(effectID)) { return; }

            bool frontIsRight = (CharacterModel.FrontDirection.x > 0);
            EffectModel model = new EffectModel();
            model.MakeObjectID(effectID);
            model.BindTargetTransform(this.transform);
            model.BindActorObjectID(ActorModel.ObjectID);
            model.SetDeltaPositionScale(BodyScale);
            model.InitFrontDirection(frontIsRight ? Vector3.right : Vector3.left);
            model.SetLoopingDuration(duration);
            _effectManager.AsyncAddEffect(model);
        }

        public void BindBoardController(BoardController boardController)
        {
            _boardController = boardController;
        }

        /// <summary>
        /// Caches the transform before any load or sync reads _cachedTransform.
        /// </summary>
        protected override void _OnAwake()
        {
            _cachedTransform = transform;
        }

        /// <summary>
        /// Acts on the SkeletonAnimation attached to _bodyRenderer's object, not on _skelAni.
        /// </summary>
        public void SetSkeletonEnable(bool enable)
        {
            SkeletonAnimation skelAni = _bodyRenderer.GetComponent<SkeletonAnimation>();
            skelAni.enabled = enable;
        }

        public void Update()
        {
            _UpdateEyeBlink();
            _CheckCharacterVisibility();
        }

        /// <summary>
        /// These serialized values are only defaults; PrepareImmuneGradient overwrites them from
        /// the immune table.
        /// </summary>
        [SerializeField]
        private float _immuneLifeDuration = 1f;
        [SerializeField]
        private Gradient _cachedImmuneColorLife;
        [SerializeField]
        private bool _immuneGradientReady;
        private float _immunePlayTime;

        /// <summary>
        /// Must run before AsyncLoad, because BodyScale and every exterior lookup read
        /// CharacterProto.
        /// </summary>
        public virtual void BindCharacterProto(CharacterProto charProto)
        {
            this.CharacterProto = charProto;
        }
        public CharacterProto CharacterProto { get; private set; }
        public Vector3 BodyScale { get { return CharacterProto.BodyScale; } }

        /// <summary>
        /// Also passes the model to BindActorModel, so ActorModel (used for effect object IDs) and
        /// CharacterModel refer to the same object.
        /// </summary>
        public virtual void BindCharacterModel(CharacterModel charModel)
        {
            this.CharacterModel = charModel;
            BindActorModel(charModel);
        }
        public CharacterModel CharacterModel { get; private set; }



        /// <summary>
        /// Sets the face helper's default to the Normal attachment, then loads the body Spine and
        /// scales the shadow, and yields once. Failures in the two loaders are not reported; a
        /// failed body load leaves _skelAni null, so Sync can fall back to the body primitive.
        /// </summary>
        public override IEnumerator AsyncLoad()
        {
            _faceToAttachment = AppConfig.Instance.FaceToAttachement;
            // The dictionary indexer throws KeyNotFoundException if the config map has no Normal
            // entry.
            string defaultAttachment = _faceToAttachment[CharacterFaceType.Normal];
            _faceHelper.DefaultAttachmentName = defaultAttachment;

            _TryLoadBodySpine(CharacterProto.ExteriorProto.SpineFilePath);

            _TryLoadShadow(AppConfig.Instance.CharacterShadowQuad);

            yield return null;
        }

        /// <summary>
        /// Activates the skeleton object that _TryLoadBodySpine left inactive, if a body was
        /// loaded.
        /// </summary>
        public void RefreshCharView()
        {
            if (_skelAni != null)
            {
                _skelAni.transform.gameObject.SetActive(true);
            }
        }
        /// <summary>
        /// Picks the footing prefab by team: per in-game slot for the human team, one path for
        /// neutral teams and another for all others. It clones the prefab under the footing pivot
        /// and sets its visibility from whether this character is the team's focused one. It
        /// returns false only when the prefab fails to load.
        /// </summary>
        public bool TryLoadFooting()
        {
            string footingPath;
            if (CharacterModel.TeamModel.IsHumanTeam)
            {
                footingPath = AppConfig.Instance.GetFriendlyFootingPath(CharacterModel.InGameSlot);
            }
            else if (CharacterModel.TeamModel.IsNeutral)
            {
                footingPath = AppConfig.Instance.NeutralFootingPath;
            }
            else
            {
                footingPath = AppConfig.Instance.EnemyFootingPath;
            }
            GameObject footingPrefab;

            bool isLoadFooting = ResourceManager.Instance.TryLoadPrefab(footingPath, out footingPrefab);
            if (!isLoadFooting)
            {
                return false;
            }
            Transform footingPivot = _cachedTransform.FindChild(AppConfig.Instance.CharacterFootingPivot);
            _footingTransform = CloningHelper.Clone(footingPivot, footingPrefab.transform);
            _SyncFooting();
            return true;
        }

        /// <summary>
        /// Multiplies the quad's current scale by BodyScale.x instead of setting it; for example
        /// (1,1,1) with BodyScale.x 1.5 becomes (1.5,1.5,1.5). It returns false when the child is
        /// not found.
        /// </summary>
        private bool _TryLoadShadow(string shadowPath)
        {
            Transform shadowQuad = _cachedTransform.FindChild(shadowPath);
            if (shadowQuad == null)
            {
                return false;
            }
            shadowQuad.localScale = shadowQuad.localScale * CharacterProto.BodyScale.x;
            return true;
        }

        /// <summary>
        /// Needs both the Spine asset and a "BodySpine" child that has a SkeletonAnimation; any
        /// missing piece returns false and leaves _skelAni unchanged.
        /// </summary>
        private bool _TryLoadBodySpine(string spinePath)
        {
            SkeletonDataAsset skeletonData;
            bool isLoadBody = ResourceManager.Instance.TryLoadSpineAsset(spinePath, out skeletonData);
            if (!isLoadBody)
            {
                return false;
            }
            Transform bodyObj = _cachedTransform.FindChild("BodySpine");
            if (bodyObj == null)
            {
                return false;
            }
            // Spine units are scaled by 0.01, so BodyScale (2,2,1) gives a local scale of
            // (0.02,0.02,0.01). The body is placed at the proto's foot position.
            bodyObj.localScale = CharacterProto.BodyScale * 0.01f;
            bodyObj.localPosition = CharacterProto.FootPosition;


            SkeletonAnimation skelAni = bodyObj.gameObject.GetComponent<SkeletonAnimation>();
            if (skelAni == null)
            {
                return false;
            }
            skelAni.skeletonDataAsset = skeletonData;
            skelAni.timeScale = AppConfig.Instance.DefaultSpineTimeScale;
            _skelAni = skelAni;
            // Kept inactive until Sync or RefreshCharView turns it on.
            _skelAni.gameObject.SetActive(false);

            _weaponSpineBoneBinder.BoneName = CharacterProto.ExteriorProto.SpineTrailBoneName;
            return true;
        }

        /// <summary>
        /// Returns false when the current skeleton has no bone with that name.
        /// </summary>
        public bool TryFindBone(string boneName, out Spine.Bone outBone)
        {
            outBone = _skelAni.skeleton.FindBone(boneName);
            if (outBone == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Team colour is set first because the primitives read _teamColor. Child EffectViews are
        /// then hidden. The primitive body is used only when the Spine sync fails and config
        /// enables it. A character with health at or below zero is turned into a corpse.
        /// </summary>
        public override void Sync()
        {
            _SyncTeamColor();

            EffectView[] childEffectViews = GetComponentsInChildren<EffectView>();
            foreach (var childEffectView in childEffectViews)
            {
                childEffectView.gameObject.SetActive(false);
            }

            if (!_TrySyncBodySpine() && AppConfig.Instance.IsBodyPrimitiveEnable)
            {
                _SyncBodyPrimitive();
            }

            if (AppConfig.Instance.IsCastablePrimitiveEnable)
            {
                _SyncCastablePrimitive();
            }

            if (CharacterModel.HealthPoint <= 0f)
            {
                _MakeCorpse();
            }
        }
 
        /// <summary>
        /// Only the character whose object ID matches the team's focused character ID shows its
        /// footing.
        /// </summary>
        private void _SyncFooting()
        {
            if (CharacterModel.IsObjectID(CharacterModel.TeamModel.FocusedCharObjID))
            {
                SetFootingAble(true);
            }
            else
            {
                SetFootingAble(false);
            }
        }

        /// <summary>
        /// Does nothing until a footing has been loaded.
        /// </summary>
        public void SetFootingAble(bool isFocused)
        {
            if (_footingTransform != null)
            {
                _footingTransform.gameObject.SetActive(isFocused);
            }
        }

        private void _SyncTeamColor()
        {
            _teamColor = _ConvertTeamColor(CharacterModel.TeamID);
            _glitter.InitializeColors(CharacterModel.TeamModel.IsHumanTeam);
        }

        /// <summary>
        /// Activates the skeleton object if its animation state does not exist yet, then resets it
        /// and every child bone binder. It then starts the model's idle animation looping on track
        /// 0, subscribes the event handler and applies facing. It returns false only without a
        /// loaded body.
        /// </summary>
        private bool _TrySyncBodySpine()
        {
            if (_skelAni == null)
            {
                return false;
            }
            if (_skelAni.state == null)
            {
                _skelAni.gameObject.SetActive(true);
            }
            _skelAni.Reset();
            DynamicSpineBoneBinder[] binders = _cachedTransform.GetComponentsInChildren<DynamicSpineBoneBinder>();
            foreach (var binder in binders)
            {
                binder.Reset();
            }
            _skelAni.state.SetAnimation(0, CharacterModel.IdleAnimationName, true);
            _skelAni.state.Event += new Spine.AnimationState.EventDelegate(_OnSkeletonAnimationEventRaised);
            _SetSkeletonAnimationDirection(_skelAni, CharacterModel.FrontDirection);
            return true;
        }

        private void _SyncBodyPrimitive()
        {
            if (_bodyPrimitiveTransform == null)
            {
                _bodyPrimitiveTransform = CloningHelper.Clone(_cachedTransform, _bodyPrimitivePrefab.transform);
            }
            _bodyPrimitiveTransform.gameObject.SetActive(true);
            // Renderer.material gives this renderer its own material instance, so the team colour
            // does not change the shared prefab material.
            _bodyPrimitiveTransform.GetComponent<Renderer>().material.color = _teamColor;
        }

        private void _SyncCastablePrimitive()
        {
            if (_castablePrimitiveTransform == null)
            {
                _castablePrimitiveTransform = CloningHelper.Clone(_cachedTransform, _castablePrimitivePrefab.transform);
            }
            float castableGridRange = CharacterModel.DefaultAttackModel.CastableGridRange;

            // The range is doubled to a diameter; a castable range of 3 gives a uniform scale of
            // 6.
            _castablePrimitiveTransform.localScale = Vector3.one * castableGridRange * 2f;
            // Multiplying a Color by 0.5 halves alpha too, so red (1,0,0,1) becomes (0.5,0,0,0.5).
            _castablePrimitiveTransform.GetComponent<Renderer>().material.color = _teamColor * 0.5f;
        }

        /// <summary>
        /// Weapon effects from default attacks are skipped while an action skill is preparing or
        /// playing.
        /// </summary>
        private void _DefaultTrailShowCallback(int trailIndex)
        {
            if (CharacterModel.IsActionSkillPlaying || CharacterModel.IsActionSkillPreparing)
            {
                return;
            }
            CharacterModel.DefaultAttackModel.PlayWeaponEffect(_effectManager, this, trailIndex);
        }

        /// <summary>
        /// Shoots at the model's current target, using the event's integer as the projectile index;
        /// it is skipped during action skills.
        /// </summary>
        private void _DefaultProjectileCallback(int projectileIndex)
        {
            if (CharacterModel.IsActionSkillPlaying || CharacterModel.IsActionSkillPreparing)
            {
                return;
            }
            CharacterModel.DefaultAttackModel.ShootProjectile(CharacterModel, CharacterModel.TargetCharModel, projectileIndex);
        }

        /// <summary>
        /// "trail_show" must match exactly, while the other two names are prefixes. Events starting
        /// with "skill_trail_" are consumed and do nothing here. Anything else goes to
        /// _NotifySpineEventRaised. The event's Int value is the index handed to the callbacks.
        /// </summary>
        private void _OnSkeletonAnimationEventRaised(Spine.AnimationState state, int trackIndex, Spine.Event e)
        {
            if (e.Data.Name == "trail_show")
            {
                if (TrailCallBack != null)
                {
                    TrailCallBack(e.Int);
                }
                else
                {
                    _DefaultTrailShowCallback(e.Int);
                }
            }
            else if (e.Data.Name.StartsWith("projectile_show"))
            {
                if (ProjectileCallBack != null)
                {
                    ProjectileCallBack(e.Int);
                }
                else
                {
                    _DefaultProjectileCallback(e.Int);
                }
            }
            else if (e.Data.Name.StartsWith("skill_trail_"))
            {
            }
            else
            {
                _NotifySpineEventRaised(e);
            }
        }

        /// <summary>
        /// Sets _isMoving before the skeleton null check, so the flag is set even without a body.
        /// If track 0 already plays the moving animation, it only updates the slitherer so the loop
        /// is not restarted. Otherwise it switches the animation only in the listed states, but it
        /// always updates the slitherer and resets the hold.
        /// </summary>
        public override void StartMoving()
        {
            if (_isMoving)
            {
                SyncFrontDirection();
                return;
            }
            if (CharacterModel.IsActionSkillPlaying || CharacterModel.IsActionSkillPreparing)
            {
                return;
            }
            _isMoving = true;

            if (_skelAni == null)
            {
                return;
            }
            _SetSkeletonAnimationDirection(_skelAni, CharacterModel.FrontDirection);
            string aniName = CharacterProto.ExteriorProto.MovingAnimationName;
            var trackEntry = _skelAni.state.GetCurrent(0);
            if (trackEntry != null && trackEntry.Animation.name == aniName)
            {
                _slitherer.SetMoveAniName(aniName);
                return;
            }
            if (CharacterModel.IsInStateIDs(
                CharacterState.MOVING,
                CharacterState.APPROACHING,
                CharacterState.LINE_UP,
                CharacterState.WINNING,
                CharacterState.HOLDING,
                CharacterState.TARGET_SELECTING,
                ActorState.RESTING))
            {
                _skelAni.state.SetAnimation(0, aniName, true);
            }
            _slitherer.SetMoveAniName(aniName);
            _aniExtensioner.ResetHold();
        }

        /// <summary>
        /// Reapplies skeleton flipping from the model's current front direction.
        /// </summary>
        public void SyncFrontDirection()
        {
            if (_skelAni == null)
            {
                return;
            }
            _SetSkeletonAnimationDirection(_skelAni, CharacterModel.FrontDirection);
        }

        /// <summary>
        /// Clears the flag before any early return, so a later StartMoving starts fresh even if the
        /// body is missing or a skill is running.
        /// </summary>
        public override void StopMoving()
        {
            _isMoving = false;
            if (_skelAni == null)
            {
                return;
            }

            if (CharacterModel.IsActionSkillPlaying || CharacterModel.IsActionSkillPreparing)
            {
                return;
            }


            //전방에 타겟이 있다면 타겟 방향을 바라본다.
            CharacterModel targetCharModel;
            if (CharacterModel.TryGetAliveTargetCharModel(out targetCharModel) && targetCharModel.IsAlive)
            {
                CharacterModel.ChangeFrontDirectionForTargetPosition(targetCharModel.CurrentPosition);
            }

            // Facing is synced before the state checks, so a playing or dead character still turns
            // toward its target.
            SyncFrontDirection();

            // In PLAYING state or when dead, the current animation is left running. Winning
            // switches to the win loop; every other case loops the waiting animation.
            if (CharacterModel.IsInStateIDs(CharacterState.PLAYING))
            {
                return;
            }
            if (!CharacterModel.IsAlive)
            {
                return;
            }

            if (CharacterModel.IsInStateIDs(CharacterState.WINNING))
            {
                Win();
                return;
            }
            _skelAni.state.SetAnimation(0, CharacterProto.ExteriorProto.WaitingAnimationName, true);
        }

        public void SetSkelAniTimeScale(float timeScale)
        {
            _skelAni.timeScale = timeScale;
        }

        /// <summary>
        /// Tries the given name as a full animation name first, then the exterior's full name built
        /// from it. The length is divided by the config's default time scale, not by
        /// _skelAni.timeScale; a 2 s animation at scale 1.25 gives 1.6. On failure duration stays
        /// 0.
        /// </summary>
        public bool TryGetAnimationDuration(string aniSubName, out float duration)
        {
            duration = 0f;

            var animation = _skelAni.state.Data.SkeletonData.FindAnimation(aniSubName);
            if (animation != null)
            {
                duration = animation.Duration / AppConfig.Instance.DefaultSpineTimeScale;
                return true;
            }
            string aniName = CharacterProto.ExteriorProto.GetSpineAnimationName(aniSubName);
            animation = _skelAni.state.Data.SkeletonData.FindAnimation(aniName);
            if (animation != null)
            {
                duration = animation.Duration / AppConfig.Instance.DefaultSpineTimeScale;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Uses the same two-step lookup as TryGetAnimationDuration, and returns an empty name on
        /// failure.
        /// </summary>
        public bool TryGetAnimationFullName(string aniSubName, out string aniName)
        {
            var animation = _skelAni.state.Data.SkeletonData.FindAnimation(aniSubName);
            if (animation != null)
            {
                aniName = aniSubName;
                return true;
            }
            string fullName = CharacterProto.ExteriorProto.GetSpineAnimationName(aniSubName);
            animation = _skelAni.state.Data.SkeletonData.FindAnimation(fullName);
            if (animation != null)
            {
                aniName = fullName;
                return true;
            }
            aniName = string.Empty;
            return false;
        }

        /// <summary>
        /// Falls back to the exterior's "attack_1" when the name cannot be resolved. It plays that
        /// animation once and queues the waiting loop after it on track 0. _isPlayingSkillAni is
        /// then held true until the next End event.
        /// </summary>
        public void PlaySkillAnimation(string aniSubName)
        {
            _isMoving = false;
            string aniName = string.Empty;
            bool isFoundActSkill = TryGetAnimationFullName(aniSubName, out aniName);
            if (!isFoundActSkill)
            {
                aniName = CharacterProto.ExteriorProto.GetSpineAnimationName("attack_1");
            }
            _skelAni.state.SetAnimation(0, aniName, false);
            _slitherer.SetPlayAniName(aniName);
            _skelAni.state.AddAnimation(0, CharacterProto.ExteriorProto.WaitingAnimationName, true, 0f);
            _aniExtensioner.ResetHold();

            _isPlayingSkillAni = true;
            _skelAni.state.End += _OnEndSkillAniMation;
        }

        public bool IsPlayingSkillAni
        {
            get
            {
                return _isPlayingSkillAni;
            }
        }

        /// <summary>
        /// Unsubscribes itself, so only one End event clears the flag per subscription.
        /// </summary>
        private void _OnEndSkillAniMation(Spine.AnimationState state, int trackIndex)
        {
            _isPlayingSkillAni = false;
            _skelAni.state.End -= _OnEndSkillAniMation;
        }

        /// <summary>
        /// Prefers RacePrefix + "_" + name (for example prefix "abc" and "stun" give "abc_stun")
        /// and otherwise uses the bare name. If SetAnimation rejects the name with an
        /// ArgumentException, it falls back to PlaySkillAnimation("waiting").
        /// </summary>
        public void PlayConditionAnimation(string aniSubName, bool loop)
        {
            _isMoving = false;
            if (_skelAni == null)
            {
                return;
            }
            _SetSkeletonAnimationDirection(_skelAni, CharacterModel.FrontDirection);
            string aniName = CharacterProto.ExteriorProto.RacePrefix + "_" + aniSubName;
            var animation = _skelAni.state.Data.skeletonData.FindAnimation(aniName);
            if (animation == null)
            {
                aniName = aniSubName;
            }
            try
            {
                _skelAni.state.SetAnimation(0, aniName, loop);
                _slitherer.SetPlayAniName(aniName);
                _aniExtensioner.ResetHold();
            }
            catch (ArgumentException)
            {
                PlaySkillAnimation("waiting");
            }
        }

        /// <summary>
        /// The caller's prefix must already end with "_". The prefixed name is returned only when
        /// the skeleton has it; otherwise the bare sub-name is returned unchecked.
        /// </summary>
        private string _GetValidateAniName(string prefix, string subName)
        {
            var skelData = _skelAni.state.Data.skeletonData;
            string fullName = prefix + subName;
            var animation = skelData.FindAnimation(fullName);
            if (animation == null)
            {
                return subName;
            }
            return fullName;
        }

        /// <summary>
        /// All three names are required; an empty one returns without changing the animation. Intro
        /// plays once, loop repeats after it, and outro is queued with a delay of duration -
        /// 1.3333334, so duration 5 gives about 3.667. The slitherer is told only the intro name.
        /// </summary>
        public void PlayConditionAnimation(string introSubName, string loopSubName, string outroSubName, float duration)
        {
            _isMoving = false;
            if (_skelAni == null)
            {
                return;
            }
            if (string.IsNullOrEmpty(introSubName))
            {
                return;
            }
            if (string.IsNullOrEmpty(loopSubName))
            {
                return;
            }
            if (string.IsNullOrEmpty(outroSubName))
            {
                return;
            }
            _SetSkeletonAnimationDirection(_skelAni, CharacterModel.FrontDirection);
            string prefix = CharacterProto.ExteriorProto.RacePrefix + "_";
            string introAniName = _GetValidateAniName(prefix, introSubName);
            string loopAniName = _GetValidateAniName(prefix, loopSubName);
            string outroAniName = _GetValidateAniName(prefix, outroSubName);

            try
            {
                _skelAni.state.SetAnimation(0, introAniName, false);
                _skelAni.state.AddAnimation(0, loopAniName, true, 0f);
                _skelAni.state.AddAnimation(0, outroAniName, false, duration - 1.3333334f);
                _slitherer.SetPlayAniName(introAniName);
                _aniExtensioner.ResetHold();
            }
            catch (ArgumentException)
            {
                PlaySkillAnimation("waiting");
            }

        }

        /// <summary>
        /// Starts the knockback slither along the attack vector and a flash. It then has the
        /// extensioner play the hit animation briefly before returning to waiting.
        /// </summary>
        public void Hit(Vector3 attackVec)
        {
            _slitherer.SetAttackDirection(attackVec);
            _slitherer.StartSlithering();
            _glitter.StartFlash(3);

            _aniExtensioner.SetMomentAniName(CharacterProto.ExteriorProto.HitAnimationName);
            _aniExtensioner.SetWaitingAnimation(CharacterProto.ExteriorProto.WaitingAnimationName);
            _aniExtensioner.StartMomentView();
        }

        /// <summary>
        /// Without a loaded body, no dying sequence runs.
        /// </summary>
        public void Die()
        {
            if (_skelAni == null)
            {
                return;
            }
            StartCoroutine(_Dying());
        }

        /// <summary>
        /// Plays the dying animation once, hides the footing's sorting children and the shadow, and
        /// fades the primitive body. After waiting out the animation's length, it toggles the body
        /// every blink interval until the model reports void time. Because show starts false, the
        /// first toggle hides the body.
        /// </summary>
        private IEnumerator _Dying()
        {
            _skelAni.state.SetAnimation(0, CharacterProto.ExteriorProto.DyingAnimationName, false);
            _aniExtensioner.ResetHold();

            _OffCharacterFootingPivot("FootingPivot");
            _SetActivateCharacterTemplate("ShadowQuad", false);

            _MakeCorpse();

            var dieAni = _skelAni.state.Data.skeletonData.FindAnimation(CharacterProto.ExteriorProto.DyingAnimationName);
            if (dieAni != null)
            {
                yield return BehaviourSingleton<TimeManager>.Instance.WaitForTimeSpan(dieAni.Duration);
            }
            bool show = false;
            while (!CharacterModel.IsVoidTime)
            {
                _skelAni.transform.gameObject.SetActive(show);
                show = !show;
                yield return BehaviourSingleton<TimeManager>.Instance.WaitForTimeSpan(AppConfig.Instance.CharacterDyingBlinkInterval);
            }
        }

        /// <summary>
        /// Deactivates each child that carries a SortingLayerSetter, not the pivot itself; a
        /// missing pivot is ignored.
        /// </summary>
        private void _OffCharacterFootingPivot(string templateName)
        {
            var fieldWeatherPivot = _cachedTransform.FindChild(templateName);
            if (fieldWeatherPivot == null)
            {
                return;
            }
            SortingLayerSetter[] sortingLayerSetters = fieldWeatherPivot.GetComponentsInChildren<SortingLayerSetter>();
            foreach (var sortingLayerSetter in sortingLayerSetters)
            {
                sortingLayerSetter.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// A missing child is ignored.
        /// </summary>
        private void _SetActivateCharacterTemplate(string templateName, bool activate)
        {
            var fieldWeatherPivot = _cachedTransform.FindChild(templateName);
            if (fieldWeatherPivot == null)
            {
                return;
            }
            fieldWeatherPivot.gameObject.SetActive(activate);
        }

        public void ShowHighLight()
        {
            _glitter.ShowHighLight(4, -1f);
        }
        public void HideHighLight()
        {
            _glitter.HideHighLight();
        }
        /// <summary>
        /// Same call as the parameterless overload, with the given duration in place of -1.
        /// </summary>
        public void ShowHighLight(float duartion)
        {
            _glitter.ShowHighLight(4, duartion);
        }
        public void ShowOutLine()
        {
            _glitter.ShowOutLine(3, -1f);
        }
        public void HideOutLine()
        {
            _glitter.HideOutLine();
        }

        /// <summary>
        /// Shows the inner effect that UpdateImmuneColor tints.
        /// </summary>
        public void ShowImmune()
        {
            _glitter.ShowInner(1);
        }
        public void HideImmune()
        {
            _glitter.HideInner();
        }

        /// <summary>
        /// Only the primitive body is faded, by halving its alpha (1 becomes 0.5); the Spine body
        /// is not touched.
        /// </summary>
        private void _MakeCorpse()
        {
            if (_bodyPrimitiveTransform != null)
            {
                Material bodyMaterial = _bodyPrimitiveTransform.GetComponent<Renderer>().material;
                Color color = bodyMaterial.color;
                color.a *= 0.5f;
                bodyMaterial.color = color;
            }
        }

        /// <summary>
        /// Returns early if the win animation is already current, so repeated calls do not restart
        /// its loop.
        /// </summary>
        public void Win()
        {
            if (_skelAni == null)
            {
                return;
            }
            if (_skelAni.AnimationName.Equals(CharacterProto.ExteriorProto.WinningAnimationName))
            {
                return;
            }
            _skelAni.state.SetAnimation(0, CharacterProto.ExteriorProto.WinningAnimationName, true);
        }
        public void Wait()
        {
            if (_skelAni == null)
            {
                return;
            }
            _skelAni.state.SetAnimation(0, CharacterProto.ExteriorProto.WaitingAnimationName, true);
        }

        /// <summary>
        /// "TEAM0001" maps to red, "TEAM0002" to blue, and any other ID, including null, to white.
        /// </summary>
        private static Color _ConvertTeamColor(string teamID)
        {
            switch (teamID)
            {
                case "TEAM0001":
                    return Color.red;
                case "TEAM0002":
                    return Color.blue;
            }
            return Color.white;
        }

        /// <summary>
        /// Normally a negative x flips the skeleton, and IsDirectionFlip inverts that. An x of
        /// exactly 0 is treated like a positive x.
        /// </summary>
        private void _SetSkeletonAnimationDirection(SkeletonAnimation skelAni, Vector3 dir)
        {
            if (CharacterProto.IsDirectionFlip)
            {
                if (dir.x < 0f)
                {
                    skelAni.skeleton.FlipX = false;
                }
                else
                {
                    skelAni.skeleton.FlipX = true;
                }
            }
            else
            {
                if (dir.x < 0f)
                {
                    skelAni.skeleton.FlipX = true;
                }
                else
                {
                    skelAni.skeleton.FlipX = false;
                }
            }
        }

        /// <summary>
        /// Resolves the face ID through the face table, then maps its face type to an attachment
        /// name. Unknown IDs or a missing table do nothing, while a face type absent from the map
        /// throws KeyNotFoundException.
        /// </summary>
        public void PlayFace(string faceId, bool forced = false)
        {
            if (_faceToAttachment == null)
            {
                _faceToAttachment = AppConfig.Instance.FaceToAttachement;
            }

            CharacterFaceTable faceTable = BehaviourSingleton<TableManager>.Instance.CharacterFaceTable;
            if (faceTable != null)
            {
                CharacterFace face = faceTable.GetFace(faceId);

                if (face != null)
                {
                    string faceAttachment = _faceToAttachment[face.FaceType];
                    _faceHelper.PlayFace(faceAttachment, face.duration, forced);
                }
            }
        }
        /// <summary>
        /// Skips the table and plays the mapped attachment for the given duration.
        /// </summary>
        public void PlayFace(CharacterFaceType faceType, float duration, bool forced = false)
        {
            if (_faceToAttachment == null)
            {
                _faceToAttachment = AppConfig.Instance.FaceToAttachement;
            }

            string faceAttachment = _faceToAttachment[faceType];
            _faceHelper.PlayFace(faceAttachment, duration, forced);
        }

        public bool IsFacePlaying()
        {
            return _faceHelper.IsPlaying;
        }

        /// <summary>
        /// Counts down by frame time. When the timer passes zero it blinks only if no other face is
        /// playing, but it resets to a random interval either way, so a busy face skips that blink
        /// instead of delaying it.
        /// </summary>
        private void _UpdateEyeBlink()
        {
            if (_faceHelper == null)
            {
                return;
            }
            _eyeBlinkCoolTime -= Time.deltaTime;
            if (_eyeBlinkCoolTime < 0f)
            {
                if (!_faceHelper.IsPlaying)
                {
                    PlayFace("eye_blink", false);
                }
                var appCfg = AppConfig.Instance;
                _eyeBlinkCoolTime = appCfg.EyeBlinkInterval.GetRandomValue();
            }
        }
        
	    /// <summary>
	    /// Searches for the child on every access and yields null if "TopPivot" is absent.
	    /// </summary>
	    public override Transform TopTransform
        {
            get
            {
                return _cachedTransform.FindChild("TopPivot");
            }
        }

        /// <summary>
        /// Searches for "BodyPivot" on every access, like TopTransform.
        /// </summary>
        public override Transform BodyTransform
        {
            get
            {
                return _cachedTransform.FindChild("BodyPivot");
            }
        }

        public void ShowBodyRenderer(bool isShow)
        {
            if (_bodyRenderer != null)
            {
                _bodyRenderer.enabled = isShow;
            }
        }

        /// <summary>
        /// Needs both a render camera and a board controller. In the listed inactive states it
        /// reports a zero position with a last argument of 0. Otherwise it reports this character's
        /// viewport position, whether its team is human, and 1.
        /// </summary>
        private void _CheckCharacterVisibility()
        {
            if (_renderCamera == null)
            {
                return;
            }
            if (_boardController == null)
            {
                return;
            }
            if (CharacterModel.IsInStateIDs(ActorState.RESTING, CharacterState.WINNING, CharacterState.DYING, ActorState.REMOVE, ActorState.HIDE, ActorState.VOID))
            {
                _boardController.SyncOutScreenIndicator(Vector3.zero, true, 0f);
                return;
            }
            Vector3 camViewportPos = _renderCamera.WorldToViewportPoint(transform.position);

            _boardController.SyncOutScreenIndicator(camViewportPos, CharacterModel.TeamModel.IsHumanTeam, 1f);
        }


        /// <summary>
        /// Scans all cameras and keeps the last one whose culling mask includes this object's
        /// layer; layer 8, for example, tests bit value 256. If none matches, the field stays null
        /// and the scan repeats on the next access.
        /// </summary>
        private Camera _renderCamera
        {
            get
            {
                if (_cachedRenderCamera == null)
                {
                    Camera[] cameras = Camera.allCameras;
                    foreach (var camera in cameras)
                    {
                        int layerMask = 1 << gameObject.layer;
                        bool isCameraObjectLayer = ((camera.cullingMask & layerMask) != 0);
                        if (isCameraObjectLayer)
                        {
                            _cachedRenderCamera = camera;
                        }
                    }
                }
                return _cachedRenderCamera;
            }
        }

        /// <summary>
        /// Replaces any previously bound general listener.
        /// </summary>
        public void BindSpineEventRaised(SpineEvent onSpineEventRaised)
        {
            _onSpineEventRaised = onSpineEventRaised;
        }

        public void UnbindSpineEventRaised()
        {
            _onSpineEventRaised = null;
        }

        public void BindSkillSpineEventRaised(SpineEvent onSpineEventRaised)
        {
            _onSkillSpineEventRaised = onSpineEventRaised;
        }

        public void UnbindSkillSpineEventRaised()
        {
            _onSkillSpineEventRaised = null;
        }

        /// <summary>
        /// Only one listener is called per event, and a bound skill listener takes priority over
        /// the general one.
        /// </summary>
        private void _NotifySpineEventRaised(Spine.Event spineEvent)
        {
            if (_onSkillSpineEventRaised != null)
            {
                _onSkillSpineEventRaised(spineEvent);
                return;
            }
            if (_onSpineEventRaised == null)
            {
                return;
            }
            _onSpineEventRaised(spineEvent);
        }

        public SkeletonAnimation SkeletonAnimation
        {
            get
            {
                return _skelAni;
            }
        }

        /// <summary>
        /// Moves the body renderer and the footing between highlight and normal sorting layers. The
        /// footing call passes true as its last argument, the body call false.
        /// </summary>
        public void SetHighlightLayer(bool highlight)
        {
            if (highlight)
            {
                ChangeLayer(_bodyRenderer.transform, "CharacterHighlight", false);
                ChangeLayer(_footingTransform, "CarpetHighlight", true);
            }
            else
            {
                ChangeLayer(_bodyRenderer.transform, "Default", false);
                ChangeLayer(_footingTransform, "Carpet", true);
            }
        }

        /// <summary>
        /// If the immune table has no entry for the model's immune type, the previous gradient
        /// state is kept, and it stays not ready if it never was.
        /// </summary>
        public void PrepareImmuneGradient()
        {
            ImmuneTable immuneTable = BehaviourSingleton<TableManager>.Instance.ImmuneTable;
            ImmuneProto immuneProto;
            if (immuneTable.TryGetImmuneProto(CharacterModel.ImmuneType, out immuneProto))
            {
                _cachedImmuneColorLife = immuneProto.Gradient;
                _immuneLifeDuration = immuneProto.GradientDuration;
                _immunePlayTime = 0f;
                _immuneGradientReady = true;
            }
        }

        /// <summary>
        /// Advances the play time and wraps it by one lifetime, then tints the inner effect with
        /// the gradient at the normalised time. With a lifetime of 2, time 1.5 plus a delta of 0.7
        /// becomes 0.2 and evaluates at 0.1.
        /// </summary>
        public void UpdateImmuneColor(ImmuneType immuneType, float timeDelta)
        {
            if (immuneType.Equals(ImmuneType.None))
            {
                return;
            }
            if (!_immuneGradientReady)
            {
                return;
            }
            _immunePlayTime += timeDelta;

            if (_immunePlayTime >= _immuneLifeDuration)
            {
                _immunePlayTime -= _immuneLifeDuration;
            }
            Color newColor = _cachedImmuneColorLife.Evaluate(_immunePlayTime / _immuneLifeDuration);
            _glitter.SetInnerColor(newColor);
        }

        /// <summary>
        /// Signature of the listeners bound for events that are not trail, projectile or
        /// skill-trail events.
        /// </summary>
        public delegate void SpineEvent(Spine.Event spineEvent);
        /// <summary>
        /// Signature of TrailCallBack and ProjectileCallBack; the integer is the Spine event's Int
        /// value.
        /// </summary>
        public delegate void _OnAniEventCallback(int trailIndex);
    }
}
