/*
 * Holds one character's action skill: its table data, its raw stat data, its usability checks, and
 * the coroutine that runs the skill from the approach to the end. Setup calls SetRawSkillData,
 * BindActionSkillProto and BindCharacterModel, and then TryPrepare, which loads the text and
 * elemental rows that the UI and emphasis code read. PlayActionSkill runs three overridable stages
 * in order: moving, preparing and playing. Between steps of the first two stages it checks a
 * cancel flag set by TryCancelSkill, and it raises object and window events when playing starts
 * and when it ends. Subclasses build on the protected helpers for hex approach, target search,
 * projectiles, damage, area effects and table lookups.
 */
namespace Telreto.ProjectD.Framework.Models
{
    using Telreto.ObjectMapper;
    using Telreto.ProjectD.Framework.Configs;
    using Telreto.ProjectD.Framework.Controllers;
    using Telreto.ProjectD.Framework.Events;
    using Telreto.ProjectD.Framework.Interfaces;
    using Telreto.ProjectD.Framework.Managers;
    using Telreto.ProjectD.Framework.Protos;
    using Telreto.ProjectD.Framework.Tables;
    using Telreto.ProjectD.Framework.Types;
    using Telreto.ProjectD.Framework.Views;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// Extends Document. The override of _TrySyncUIView below handles this skill's attribute names
    /// and passes any other name on to the base class.
    /// </summary>
    public class ActionSkillModel : Document
    {
        /// <summary>
        /// A casting range equal to this value means the skill needs no approach.
        /// _OnMovingActionSkill returns before any movement, and _isCastableRange reports every
        /// cell as castable. It is also the range reported when no proto is bound.
        /// </summary>
        private const int MAP_CAST_GRID_RANGE = 0;
        /// <summary>
        /// Set only by SetRawSkillData from the "enabled" entry. It stays false on a new instance
        /// when that entry is missing.
        /// </summary>
        private bool _enabled;
        /// <summary>
        /// The "stat" dictionary, kept as given. _TryGetSkillStat maps it to a typed stat object on
        /// request. It stays null until SetRawSkillData finds a dictionary under "stat".
        /// </summary>
        private Dictionary<string, object> _rawSkillStat;

        /// <summary>
        /// When false, _StartSkillEmphasis and _EndSkillEmphasis still wait their full durations
        /// but raise no emphasis events.
        /// </summary>
        public bool IsEmphasisOn = true;
        /// <summary>
        /// Targeting rules. The movement stage reads IsTargetOwnSelf and IsSingleTarget, the
        /// emphasis choice reads IsIgnoreEnemy, and StartAutoActionSkill sends the whole object
        /// with the start event.
        /// </summary>
        public ActionSkillTargetSearchInfo SearchInfo = new ActionSkillTargetSearchInfo();

        protected Telreto.ProjectD.Framework.Protos.ActionSkillProto _actionSkillProto;
        private CharacterModel _charModel;
        private bool _isSelected;
        private bool _isPreparing;
        private bool _isPlaying;
        protected bool _isIgnoreSkillOverlay;
        protected bool _isPlayLandscapeOverlay = true;
        private Telreto.ProjectD.Framework.Protos.SkillTextProto _skillTextProto;
        protected Telreto.ProjectD.Framework.Protos.SkillElementalProto _skillElementalProto;
        /// <summary>
        /// Set by TryCancelSkill and cleared at the start of each PlayActionSkill. It is read only
        /// between steps of the moving and preparing stages.
        /// </summary>
        private bool _isCanceled;

        private bool _isTargetActor;
        private HexCoord2 _targetCoord;
        private ActorModel _targetActorModel;

        public ActionSkillModel() : base()
        {
            
        }
        /// <summary>
        /// Reads two optional entries. A "stat" value that is not a Dictionary&lt;string,
        /// object&gt; is ignored without a log and leaves any earlier stat in place; only a missing
        /// key is logged. The "enabled" value goes through ToString and bool.TryParse, so a bool
        /// true or the text "true" in any case enables the skill, while "1" or "yes" disables it. A
        /// missing "enabled" key leaves _enabled untouched.
        /// </summary>
        public void SetRawSkillData(Dictionary<string, object> skillData)
        {
            object objStat = null;
            if (skillData.TryGetValue("stat", out objStat) == true)
            {
                Dictionary<string, object> objStatData = objStat as Dictionary<string, object>;
                if (objStatData != null)
                {
                    this._rawSkillStat = objStatData;
                }
            }
            else
            {
                Debug.LogErrorFormat("요구되는 스테이트 없음 : {0}", skillData);
            }

            object objEnabled = null;
            if (skillData.TryGetValue("enabled", out objEnabled) == true)
            {
                if (bool.TryParse(objEnabled.ToString(), out this._enabled) == false)
                {
                    this._enabled = false;
                }
            }
        }

        public bool Enabled
        {
            get { return this._enabled; }
        }

        /// <summary>
        /// Almost every table-driven property falls back to an empty or default value while no
        /// proto is bound. Bind the proto before calling TryPrepare, which returns false without
        /// one.
        /// </summary>
        public void BindActionSkillProto(Telreto.ProjectD.Framework.Protos.ActionSkillProto actionSkillProto)
        {
            this._actionSkillProto = actionSkillProto;
        }
        public virtual string ActionSkillID
        {
            get {
                if (this._actionSkillProto == null)
                {
                    return string.Empty;
                }
                return this._actionSkillProto.ActionSkillID;
            }
        }
        public ActionSkillType ActionType {
            get {
                if (this._actionSkillProto == null)
                {
                    return ActionSkillType.NONE;
                }
                return this._actionSkillProto.ActionType;
            }
        }
        /// <summary>
        /// Normal when no proto is bound. This value selects the elemental row in TryPrepare and
        /// the effect naming convention in _MakeEffectID, and it is stamped on damage models and
        /// area effects.
        /// </summary>
        public virtual ElementalType ElementalType
        {
            get {
                ElementalType elementalType = ElementalType.Normal;
                if (this._actionSkillProto != null)
                {
                    elementalType = this._actionSkillProto.ElementalType;
                }

                return elementalType;
            }
        }
        /// <summary>
        /// Expands the proto's starting effect format through _MakeEffectID. The result is empty
        /// when no proto is bound or when the element has no naming convention.
        /// </summary>
        protected string _skillStartingEffectID
        {
            get
            {
                if (this._actionSkillProto == null)
                {
                    return string.Empty;
                }
                return this._MakeEffectID(this._actionSkillProto.SkillStartingEffectID);
            }
        }
        /// <summary>
        /// Null, not an empty list, when no proto is bound. The callback hookup checks for both
        /// null and a zero count, so a skill without weapon effects never subscribes to trail
        /// events.
        /// </summary>
        protected List<string> _WeaponEffectIDs
        {
            get
            {
                if (this._actionSkillProto == null)
                {
                    return null;
                }
                return this._actionSkillProto.WeaponEffectIDs;
            }
        }
        protected List<string> _ProjectileIDs
        {
            get
            {
                if (this._actionSkillProto == null)
                {
                    return null;
                }
                return this._actionSkillProto.ProjectileIDs;
            }
        }
        protected string _HitEffectID
        {
            get
            {
                if (this._actionSkillProto == null)
                {
                    return string.Empty;
                }
                return this._actionSkillProto.HitEffectID;
            }
        }
        /// <summary>
        /// Bound by BindCharacterModel. IsUsable and TryCancelSkill treat null as "not available",
        /// while the prepare stage, _SkillCanceled and the approach helpers use it without a check.
        /// </summary>
        protected Models.CharacterModel _CharModel {
            get { return this._charModel; }
        }

        /// <summary>
        /// Signed change to the caster's skill points. A positive value generates points and is
        /// drawn with a plus sign in the SkillPoint label; a negative value is a cost that IsUsable
        /// checks.
        /// </summary>
        public int SkillPointDelta {
            get {
                if (this._actionSkillProto == null)
                {
                    return 0;
                }
                return this._actionSkillProto.SkillPointDelta;
            }
        }

        public bool IsSelected
        {
            get { return this._isSelected; }
        }
        protected virtual bool _containCrowdControl
        {
            get { return false; }
        }

        public virtual bool IsInstantSkill
        {
            get { return false; }
        }

        public bool IsPreparing
        {
            get { return this._isPreparing; }
            private set { this._isPreparing = value; }
        }
        public bool IsPlaying
        {
            get { return this._isPlaying; }
            private set { this._isPlaying = value; }
        }

        /// <summary>
        /// The checks run in a fixed order, and the first one that fails returns false: enabled
        /// flag, bound character, current wave, skill disable, charged action point, both ban
        /// checks, then skill points.
        /// </summary>
        public bool IsUsable
        {
            get
            {
                if (this.Enabled == false)
                {
                    return false;
                }
                if (this._CharModel == null)
                {
                    return false;
                }
                if (this._CharModel.IsInCurrentWave == false)
                {
                    return false;
                }
                if (this._CharModel.IsActionSkillDisable == true)
                {
                    return false;
                }
                if (this._CharModel.IsActionPointCharged == false)
                {
                    return false;
                }
                if (this._CharModel.IsBanActivatedSkill() == true)
                {
                    return false;
                }
                if (this._CharModel.IsBanActionSkill() == true)
                {
                    return false;
                }
                // A cost may spend points down to exactly zero. With CurSkillPoint 3, a delta of
                // -3 gives 0 and passes, while -4 gives -1 and fails. Any positive delta passes
                // whenever the current points are not negative.
                if (this._CharModel.CurSkillPoint + this.SkillPointDelta < 0)
                {
                    return false;
                }

                return true;
            }
        }
        /// <summary>
        /// The proto's icon file name, or an empty name when no proto is bound, is passed through
        /// AppConfig.GetSkillIconPath in both cases.
        /// </summary>
        public string IconPath
        {
            get
            {
                string iconPath = string.Empty;
                if (this._actionSkillProto != null)
                {
                    iconPath = this._actionSkillProto.IconFileName;
                }

                return AppConfig.Instance.GetSkillIconPath(iconPath);
            }
        }

        public bool IsPlayLandscapeOverlay
        {
            get { return this._isPlayLandscapeOverlay; }
        }

        /// <summary>
        /// Null until TryPrepare has loaded the skill text.
        /// </summary>
        public string SkillWord
        {
            get
            {
                if (this._skillTextProto == null)
                {
                    return null;
                }
                return this._skillTextProto.SkillWord;
            }
        }
        /// <summary>
        /// Resets both play flags first, so a call also clears a stale preparing or playing state.
        /// It fails without a proto or without a text row for ActionSkillID. On success it caches
        /// the elemental row for ElementalType; _StartSkillEmphasis reads that row's fields without
        /// a null check, so it needs a successful TryPrepare first.
        /// </summary>
        public virtual bool TryPrepare()
        {
            this.IsPlaying = false;
            this.IsPreparing = false;
            if (this._actionSkillProto == null)
            {
                return false;
            }
            TextTable textTable = BehaviourSingleton<TableManager>.Instance.TextTable;
            if (textTable.TryGetSkillText(this.ActionSkillID, out this._skillTextProto) == false)
            {
                return false;
            }
            SkillElementalTable skillElementalTable = BehaviourSingleton<TableManager>.Instance.SkillElementalTable;
            this._skillElementalProto = skillElementalTable.GetSkillElementalProto(this.ElementalType);
            return true;
        }

        public void BindCharacterModel(CharacterModel charModel)
        {
            this._charModel = charModel;
        }

        /// <summary>
        /// Maps the raw stat dictionary to StatType with ObjectMapperHelper on every call. A
        /// missing dictionary and a mapping that yields null both log an error with the skill ID
        /// and return false, leaving skillStat null.
        /// </summary>
        protected virtual bool _TryGetSkillStat<StatType>(out StatType skillStat) where StatType : class
        {
            skillStat = null;
            if (this._rawSkillStat != null)
            {
                skillStat = ObjectMapperHelper.Unmarshall<StatType>(this._rawSkillStat);
            }

            if (skillStat == null)
            {
                Debug.LogErrorFormat("요구되는 스테이트 없음 : actionID<{0}> state<{1}>", this.ActionSkillID, this._rawSkillStat);
            }

            return skillStat != null;
        }

        /// <summary>
        /// Stores the flag and then asks the bound views to refresh the "Selected" attribute.
        /// _TrySyncUIView turns that attribute into the active state of the selection marker.
        /// </summary>
        public void SetSelected(bool isSelected)
        {
            this._isSelected = isSelected;
            this.TrySyncAttrUIViews("Selected");
        }

        /// <summary>
        /// First stage of PlayActionSkill, in two parts. For a single target on another team, it
        /// hands the target to the caster's controller so the caster chases it. Then, unless the
        /// casting range is MAP_CAST_GRID_RANGE, it walks the caster into range. Self-targeting
        /// skills skip both parts.
        /// </summary>
        protected virtual IEnumerator _OnMovingActionSkill(ActionSkillPlayInfo playInfo)
        {
            if (this.SearchInfo.IsTargetOwnSelf == true)
            {
                yield break;
            }

            // target이 enemy인 경우 몬스터는 추격
            if (this.SearchInfo.IsSingleTarget == true)
            {
                // single target은 targetObjID가 0일 수 없어야한다. 
                if (playInfo.TargetObjectIDs.Count == 0)
                {
                    Debug.LogError("기술 타겟 캐릭터 정보가 없는데 기술을 발동하려함");
                }

                string targetObjID = playInfo.TargetObjectIDs[0];
                CharacterModel targetModel = null;
                CharacterController targetCtrl = null;
                // The target is resolved through the character manager. If no controller exists
                // for the ID, targetModel stays null and no chase target is set.
                if (playInfo.WorldStageControllable.CharacterManager.TryGetCtrl(targetObjID, out targetCtrl))
                {
                    targetModel = targetCtrl.CharacterModel;
                }
                
                // A chase target is set only when three conditions hold together: the target
                // resolved, the target's team is not the caster's, and the caster has a
                // CharacterController. A caster without one gets no chase target.
                CharacterController casterCharCtrl = null;
                // 사용하려는 스킬을 타겟에게 발동하려고 할 때에 캐스터가 같은 팀이면 추적이 의미가 없으므로 체크
                if (targetModel != null &&
                    playInfo.CharModel.IsTeamID(targetModel.TeamID) == false &&
                    playInfo.WorldStageControllable.CharacterManager.TryGetCtrl(playInfo.CharModel.ObjectID, out casterCharCtrl))
                {
                    casterCharCtrl.SetTargetModel(targetModel);
                }
            }

            // With a range of MAP_CAST_GRID_RANGE the skill is cast from where the caster stands,
            // so no movement routine is built.
            if (this._castableGridRange == MAP_CAST_GRID_RANGE)
            {
                yield break;
            }

            IEnumerator moveEnumerator;
            if (this.SearchInfo.IsSingleTarget == true)
            {
                // single target은 targetObjID가 0일 수 없어야한다. 
                if (playInfo.TargetObjectIDs.Count == 0)
                {
                    Debug.LogError("기술 타겟 캐릭터 정보가 없는데 기술을 발동하려함");
                }

                string targetObjID = playInfo.TargetObjectIDs[0];
                CharacterModel targetModel = null;
                CharacterController targetCtrl = null;
                if (playInfo.WorldStageControllable.CharacterManager.TryGetCtrl(targetObjID, out targetCtrl))
                {
                    targetModel = targetCtrl.CharacterModel;
                }

                // 타겟이 자기 자신이면 건너뜀
                if(playInfo.CharModel.IsObjectID(targetObjID) == true)
                {
                    yield break;
                }

                // A target whose controller is gone is not chased; the skill itself handles it.
                if (targetModel == null)
                {
                    yield break;
                }

                // Single-target skills follow the target actor and recompute the approach cell as
                // it moves. A self-target or a target that did not resolve ends the stage before
                // this point.
                moveEnumerator = this._MoveToTarget(playInfo, targetModel);
            }
            else
            {
                // Other skills convert the chosen world position to a hex. They stop once that hex
                // is within casting range, not on arrival.
                moveEnumerator = this._MoveToCoord(playInfo, new HexCoord2(playInfo.SelectedPosition));
            }

            // Relays each value the chosen movement routine yields to the enclosing coroutine
            // until that routine finishes.
            do
            {
                yield return moveEnumerator.Current;
            }
            while (moveEnumerator.MoveNext() == true);
        }
        /// <summary>
        /// Second stage. Human-team casters skip it entirely. Other casters show the elemental
        /// prepare effect and the prepare condition animation, wait ActionPrepareDelay, and then
        /// poll until neither ban check holds. It reads the bound _CharModel, not
        /// playInfo.CharModel.
        /// </summary>
        protected virtual IEnumerator _OnPrepareActionSkill(ActionSkillPlayInfo playInfo)
        {
            // 선제공격은 캐릭터만 함
            if (this._CharModel.TeamModel.IsHumanTeam)
            {
                yield break;
            }

            float prepareDuration = AppConfig.Instance.ActionPrepareDelay;

            string prepareEffectID = AppConfig.Instance.GetPrepareEffectIDType1(this.ElementalType);
            if (string.IsNullOrEmpty(prepareEffectID) == false)
            {
                ObjectEventManager.RaiseEvent(new CreateActorEffectObjectEvent(prepareEffectID, this._CharModel.ObjectID, prepareDuration));
            }

            string prepareAniSubName = this._CharModel.CharExteriorProto.PrepareAnimationName;
            playInfo.CharView.PlayConditionAnimation(prepareAniSubName, true);

            // Counting down in fixed 0.1 second steps rounds the wait up to whole steps. A delay
            // of 0.25 runs through 0.25, 0.15, 0.05 and -0.05, which is three waits or about 0.3
            // seconds. A delay of zero or less waits nothing.
            while (prepareDuration > 0.0f)
            {
                yield return new WaitForSeconds(0.1f);

                prepareDuration = prepareDuration - 0.1f;
            }

            // 자기 차례까지 기다림. caster/target이 action점수 소비 안할때까지
            while (true)
            {
                // Polled every 0.1 seconds with no time limit, so the stage lasts as long as
                // either ban stays active on the caster.
                if (this._CharModel.IsBanActionSkill() == false && this._CharModel.IsBanActivatedSkill() == false)
                {
                    break;
                }

                yield return new WaitForSeconds(0.1f);
            }
        }
        /// <summary>
        /// Third stage, where the skill's actual effect happens. It is empty here, so nothing
        /// happens unless a subclass overrides it. PlayActionSkill steps through any IEnumerator
        /// this routine yields before it yields the enumerator object itself.
        /// </summary>
        protected virtual IEnumerator _OnPlayActionSkill(ActionSkillPlayInfo playInfo)
        {
            yield break;
        }
        /// <summary>
        /// Runs the three stages in order as one coroutine and owns the play flags. IsPreparing is
        /// true during moving and preparing, IsPlaying is true from the played event until the
        /// skill animation stops, and both are false at the end. Cancellation works only during the
        /// first two stages; once playing begins, TryCancelSkill returns false because IsPreparing
        /// is already false.
        /// </summary>
        public IEnumerator PlayActionSkill(ActionSkillPlayInfo playInfo)
        {
            this.IsPreparing = true;
            this.IsPlaying = false;

            this._isCanceled = false;

            IEnumerator movingRoutine = this._OnMovingActionSkill(playInfo);
            // A cancel noticed between moving steps stops the mover and plays the hit animation
            // through _SkillCanceled. No end events are raised on that path.
            while (movingRoutine.MoveNext() == true)
            {
                if (this._isCanceled == true)
                {
                    this._SkillCanceled(playInfo);
                    yield break;
                }

                yield return movingRoutine.Current;
            }

            IEnumerator waitingRoutine = this._OnPrepareActionSkill(playInfo);
            while (waitingRoutine.MoveNext() == true)
            {
                // A caster that dies while preparing ends the coroutine without cancel handling
                // and without end events.
                if (this._CharModel.IsAlive == false)
                {
                    yield break;
                }
                if (this._isCanceled == true)
                {
                    this._SkillCanceled(playInfo);
                    yield break;
                }

                yield return waitingRoutine.Current;
            }

            // From here on the skill cannot be cancelled, because TryCancelSkill requires
            // IsPreparing to be true.
            this.IsPreparing = false;
            this.IsPlaying = true;

            // 기술 애니메이션이 시작됨을 옵저버에게 알림
            ObjectEventManager.RaiseEvent(
                new ActionSkillPlayedObjectEvent(
                    playInfo.CharModel.ObjectID, 
                    playInfo.CharModel.TeamModel.IsHumanTeam, 
                    this.ActionSkillID));

            // Skill Overlay 플레이
            if (this._isIgnoreSkillOverlay == false)
            {
                // The overlay is skipped when a subclass sets _isIgnoreSkillOverlay.
                // IsPlayLandscapeOverlay is passed along in the event.
                WindowEventManager.RaiseEvent(
                    new ActionSkillOverlayWindowEvent(
                        playInfo.CharModel.ObjectID, 
                        this.ActionSkillID, 
                        this.ElementalType, 
                        this.IsPlayLandscapeOverlay));
            }

            // 스킬 발동시 방향을 타겟으로 전환
            CharacterView charView = playInfo.CharView;
            CharacterModel charModel = playInfo.CharModel;
            // Facing is set toward SelectedPosition before the skill routine runs. The animation
            // and any FrontDirection-based shoot offsets therefore start pointed at the chosen
            // spot.
            if (charView != null && charModel != null)
            {
                charModel.ChangeFrontDirectionForTargetPosition(playInfo.SelectedPosition);
                charView.SyncFrontDirection();
            }

            IEnumerator skillRoutine = this._OnPlayActionSkill(playInfo);
            // The iterator body does not run until its first MoveNext, so the callbacks are
            // attached before any of _OnPlayActionSkill executes. They stay attached for the whole
            // play stage and until the animation wait below has finished.
            this._AddAnimationCallBack(playInfo);

            // Flattens one level of nesting. When the skill routine yields an IEnumerator, that
            // enumerator's values are relayed first, and then the enumerator object itself is
            // yielded to the caller.
            do
            {
                object val = skillRoutine.Current;
                if(val is IEnumerator)
                {
                    IEnumerator subRoutine = val as IEnumerator;
                    do
                    {
                        yield return subRoutine.Current;
                    }
                    while (subRoutine.MoveNext() == true);
                }
                yield return skillRoutine.Current;
            }
            while (skillRoutine.MoveNext() == true);

            // skilll animation먼저 실행하다 중단되는 경우가 있다
            // 기술이 완료되기전에 코드 상에서 _OnPlayActionSkill에서 모두 실행될걸로 보이는데
            // 실행완료직후 애니메이션 플레이될 시간까지 보장을 위해 추가대기
            while (playInfo.CharView.IsPlayingSkillAni == true)
            {
                yield return null;
            }
                
            this.IsPreparing = false;
            this.IsPlaying = false;

            // Removal uses the same conditions as _AddAnimationCallBack, so the subscriptions stay
            // balanced as long as the proto is not rebound during play.
            this._RemoveAnimatrionCallBack(playInfo);

            // The end is announced on both the object and window event channels after the flags
            // are cleared, so listeners see the skill as idle.
            ObjectEventManager.RaiseEvent(new ActionSkillEndObjectEvent(playInfo.CharModel.ObjectID, this.ActionSkillID));
            WindowEventManager.RaiseEvent(new ActionSkillEndWindowEvent(playInfo.CharModel.ObjectID, this.ActionSkillID));
        }

        /// <summary>
        /// Subscribes only the handlers the proto has data for: trail events when weapon effect IDs
        /// exist, and projectile events when projectile IDs exist.
        /// </summary>
        private void _AddAnimationCallBack(ActionSkillPlayInfo playInfo)
        {
            // skill weaponeffect
            if (this._WeaponEffectIDs != null && this._WeaponEffectIDs.Count > 0)
            {
                playInfo.CharView.TrailCallBack += this._OnTrailShowCallback;
            }

            // projectile
            if (this._ProjectileIDs != null && this._ProjectileIDs.Count > 0)
            {
                playInfo.CharView.ProjectileCallBack += this._OnProjectileCallback;
            }
        }
        private void _RemoveAnimatrionCallBack(ActionSkillPlayInfo playInfo)
        {
            if (this._WeaponEffectIDs != null && this._WeaponEffectIDs.Count > 0)
            {
                playInfo.CharView.TrailCallBack -= this._OnTrailShowCallback;
            }

            if (this._ProjectileIDs != null && this._ProjectileIDs.Count > 0)
            {
                playInfo.CharView.ProjectileCallBack -= this._OnProjectileCallback;
            }
        }
        /// <summary>
        /// Clamps the animation's trail index into the list, so an out-of-range index reuses an end
        /// entry. With three IDs, index 5 uses the third and -1 uses the first. An empty entry
        /// means that trail shows no effect.
        /// </summary>
        protected virtual void _OnTrailShowCallback(int trailIdx)
        {
            trailIdx = Mathf.Clamp(trailIdx, 0, this._WeaponEffectIDs.Count - 1);
            string weaponEffectID = this._WeaponEffectIDs[trailIdx];
            
            if (weaponEffectID == string.Empty)
            {
                return;
            }

            ObjectEventManager.RaiseEvent(new CreateActorEffectObjectEvent(weaponEffectID, this._CharModel.ObjectID));
        }
        /// <summary>
        /// Empty here, so projectile events from the view do nothing unless a subclass overrides
        /// this.
        /// </summary>
        protected virtual void _OnProjectileCallback(int projectileIdx)
        {
        }

        /// <summary>
        /// Succeeds only while IsPreparing is true, which means during the moving and preparing
        /// stages. It clears both flags at once and sets the cancel flag, which PlayActionSkill
        /// notices at its next step. It returns false when no character is bound.
        /// </summary>
        public virtual bool TryCancelSkill()
        {
            if (this._CharModel == null)
            {
                return false;
            }

            if (this.IsPreparing == false)
            {
                return false;
            }

            this.IsPreparing = false;
            this.IsPlaying = false;

            this._isCanceled = true;
            return true;
        }
        /// <summary>
        /// Stops any movement in progress and plays the caster's hit animation as the visible
        /// reaction to the cancel.
        /// </summary>
        private void _SkillCanceled(ActionSkillPlayInfo info)
        {
            string hitAniName = this._CharModel.CharExteriorProto.HitAnimationName;
            CharacterView charView = info.CharView;

            if (info.Mover != null)
            {
                info.Mover.StopMoving();
            }

            charView.PlaySkillAnimation(hitAniName);
        }


        /// <summary>
        /// Maps attribute names to view updates. Icon, Name and BossHUDName return the setter's
        /// result; the other handled names return true. Unknown names go to the base class.
        /// </summary>
        protected override bool _TrySyncUIView(string attrName, UIView view)
        {
            switch (attrName)
            {
                case "Icon":
                    return this._TrySet2DSprite(view, this.IconPath);

                case "CcIcon":
                    // The crowd-control marker follows _containCrowdControl, which is false here
                    // and virtual so that subclasses can change it.
                    view.gameObject.SetActive(this._containCrowdControl);
                    return true;

                case "LockedIcon":
                    view.gameObject.SetActive(this.Enabled == false);
                    return true;

                case "Selected":
                    view.gameObject.SetActive(this._isSelected);
                    return true;

                case "Name":
                    {
                        string name = string.Empty;
                        if(this._skillTextProto != null)
                        {
                            name = this._skillTextProto.SkillName;
                        }

                        // A usable skill shows the plain name. Otherwise the label is the disabled
                        // color, then the name, then "[-]". The label therefore changes with
                        // IsUsable's inputs each time the view is resynced.
                        if (this.IsUsable == true)
                        {
                            return this._TrySetLabel(view, name);
                        }
                        else
                        {
                            return this._TrySetLabel(view, "{0}{1}[-]", AppConfig.Instance.DisableActionSkillTextColor, name);
                        }

                    }
                case "BossHUDName":
                    {
                        string name = string.Empty;
                        if (this._skillTextProto != null)
                        {
                            name = this._skillTextProto.SkillName;
                        }

                        // The boss HUD shows the name in normal color only while the skill is
                        // preparing or playing, regardless of IsUsable.
                        if (this.IsPlaying == true || this.IsPreparing == true)
                        {
                            return this._TrySetLabel(view, name);
                        }
                        else
                        {
                            return this._TrySetLabel(view, "{0}{1}[-]", AppConfig.Instance.DisableActionSkillTextColor, name);
                        }
                    }

                case "SkillPoint":
                    // Worked cases: usable with delta 2 shows the SP-generation color, "+2" and
                    // "[-]"; usable with delta -3 shows "-3" with no color; unusable with delta 2
                    // shows "+2" wrapped in the disabled color. Zero counts as non-positive and
                    // prints as "0". The label setter's result is not checked.
                    if (this.IsUsable == true)
                    {
                        string sp = (this.SkillPointDelta > 0) ? 
                            string.Format("{0}+{1}[-]", AppConfig.Instance.SpGenActionSkillSpColor, this.SkillPointDelta) : 
                            string.Format("{0}", this.SkillPointDelta);
                        this._TrySetLabel(view, sp);
                    }
                    else
                    {
                        string sp = (this.SkillPointDelta > 0) ? 
                            string.Format("+{0}", this.SkillPointDelta) : 
                            string.Format("{0}", this.SkillPointDelta);
                        this._TrySetLabel(view, "{0}{1}[-]", AppConfig.Instance.DisableActionSkillTextColor, sp);
                    }
                    return true;

                // Accepted and ignored, so the base class never receives this name.
                case "IsSelected":
                    return true;


                default:
                    return base._TrySyncUIView(attrName, view);
            }
        }

        /// <summary>
        /// Virtual hook that by default only waits a single frame.
        /// </summary>
        public virtual IEnumerator StartActionSkillCondition(ActionSkillPlayInfo playInfo)
        {
            yield return null;
        }

        /// <summary>
        /// Does not play the skill itself. It picks targets through the overridable
        /// ChoiceAutoActionTarget and raises a start event carrying the targets, SearchInfo and
        /// ground position.
        /// </summary>
        public void StartAutoActionSkill(CharacterManager charManager, CharacterModel casterCharModel)
        {
            // 타겟을 찾는방법 제작
            Vector3 groundPos;
            List<string> targetObjIDs;
            List<string> subTargetObjIDs;
            this.ChoiceAutoActionTarget(charManager, casterCharModel, out groundPos, out targetObjIDs, out subTargetObjIDs);

            // 기술 넣은 상태 1 : 기술 시작
            ObjectEventManager.RaiseEvent(
                new ActionSkillStartObjectEvent(
                    casterCharModel.ObjectID, 
                    casterCharModel.TeamModel.IsHumanTeam, 
                    this.ActionSkillID, 
                    this.SearchInfo, 
                    groundPos, 
                    targetObjIDs, 
                    subTargetObjIDs));
        }
        /// <summary>
        /// Default targeting uses the caster's current target actor, or the caster itself when
        /// there is none. The ground position is that actor's position, the main list holds only
        /// its ID, and the sub-target list is empty.
        /// </summary>
        public virtual void ChoiceAutoActionTarget(CharacterManager charManager, CharacterModel casterCharModel, out Vector3 groundPos, out List<string> targetObjIDs, out List<string> subTargetObjIDs)
        {
            // 기본적으로 타겟없는 기술은 타겟을 나로 설정함
            ActorModel usableActor = casterCharModel.TargetActorModel != null ? casterCharModel.TargetActorModel : casterCharModel;

            groundPos = usableActor.CurrentPosition;
            targetObjIDs = new List<string>() { usableActor.ObjectID };
            subTargetObjIDs = new List<string>();
        }

        /// <summary>
        /// Casting range in hex cells, taken from the proto, or MAP_CAST_GRID_RANGE when no proto
        /// is bound. Both movement routines compare it with HexCoord2.Distance.
        /// </summary>
        protected int _castableGridRange
        {
            get
            {
                if(this._actionSkillProto == null)
                {
                    return MAP_CAST_GRID_RANGE;
                }
                return this._actionSkillProto.CastingRange;
            }
        }
        /// <summary>
        /// Walks toward a fixed hex and stops as soon as the mover's current frame coordinate is
        /// within casting range. Occupancy is released before moving and set again on the stopping
        /// cell, so the map holds the caster only where it ends up.
        /// </summary>
        private IEnumerator _MoveToCoord(ActionSkillPlayInfo info, HexCoord2 targetCoord)
        {
            HexMapManager mapManager = info.WorldStageControllable.MapManager;
            HexMover mover = info.Mover;

            CharacterModel casterCharModel = info.CharModel;
            CharacterView casterView = info.CharView;

            // A cell counts as castable at any distance up to and including the range: with range
            // 2, distance 2 passes and 3 fails. Unlike _isCastableRange, there is no sector-angle
            // check here.
            Func<HexCoord2, HexCoord2, bool> isCastableCoord = (casterCoord, candidateCoord) =>
            {
                int distance = casterCoord.Distance(candidateCoord);
                if (distance > this._castableGridRange)
                {
                    return false;
                }

                return true;
            };


            // target 방향으로 front 바꾸기
            Vector3 front = (casterCharModel.CurrentCoord.X < targetCoord.X) ? Vector3.right : Vector3.left;
            // The looping move animation and a left or right facing are applied before the range
            // check, so they are set even when no step is taken. Equal X counts as facing left.
            casterView.SkeletonAnimation.state.SetAnimation(0, casterCharModel.MovingAniName, true);
            casterCharModel.ChangeFrontDirection(front);
            casterView.SyncFrontDirection();
            
            // 이미 다가갈 수 있는 거리인지 체크한다.
            if (isCastableCoord(mover.CurrentFrameCoord, targetCoord) == true)
            {
                yield break;
            }
            
            // target으로 다가간다
            mover.TryStartMoving(targetCoord);
            // charController가 있을때만 단일 레이캐스팅이므로 이동만 할때만 반드시 이동처리 해줌
            mapManager.ReleaseOccupied(casterCharModel.ObjectID);

            // 다가갈때까지 대기
            while(mover.IsMoving == true)
            {
                if (isCastableCoord(mover.CurrentFrameCoord, targetCoord) == true)
                {
                    break;
                }

                // Polls every 0.1 seconds through TimeManager. The loop also ends when the mover
                // stops on its own.
                yield return BehaviourSingleton<TimeManager>.Instance.WaitForTimeSpan(0.1f);
            }

            mover.StopMoving();

            // The caster's final cell is claimed using mover.CurrentFrameCoord, the same
            // coordinate the range checks used.
            mapManager.SetOccupied(casterCharModel.ObjectID, mover.CurrentFrameCoord);
        }
        /// <summary>
        /// Approaches an actor that may move. It picks an approach cell with
        /// _TryGetApproachableCoord and walks there. On each 0.1 second tick it restarts the mover
        /// if it stopped short, and re-plans when the living target has changed cell. It ends when
        /// the caster stands on the approach cell or is within range and sector of the target's
        /// last known cell.
        /// </summary>
        private IEnumerator _MoveToTarget(ActionSkillPlayInfo info, ActorModel targetActorModel)
        {
            HexMapManager mapManager = info.WorldStageControllable.MapManager;
            HexMover mover = info.Mover;

            CharacterModel casterCharModel = info.CharModel;
            CharacterView casterView = info.CharView;

            HexCoord2 targetCoord = targetActorModel.CurrentCoord;

            // 시전자가 캐릭터인지 몬스터인지 체크
            CharacterController charController = null;
            // The caster's controller lookup only decides the occupancy handling below. A caster
            // without a CharacterController keeps its map occupancy while it moves.
            info.WorldStageControllable.CharacterManager.TryGetCtrl(casterCharModel.ObjectID, out charController);

            casterView.SkeletonAnimation.state.SetAnimation(0, casterCharModel.MovingAniName, true);
            // target 방향으로 front 바꾸기
            Vector3 front = (casterCharModel.CurrentCoord.X < targetCoord.X) ? Vector3.right : Vector3.left;
            casterCharModel.ChangeFrontDirection(front);
            casterView.SyncFrontDirection();

            // 이미 다가갈 수 있는 거리인지 체크한다.
            if (this._isCastableRange(casterCharModel.CurrentCoord, targetCoord) == true)
            {
                yield break;
            }

            HexCoord2 castableCoord;
            // 다가갈 수 있는 그리드를 만든다.
            if (this._TryGetApproachableCoord(mapManager, casterCharModel.CurrentCoord, targetCoord, out castableCoord) == false)
            {
                // When no approach cell exists, this routine ends and PlayActionSkill goes on to
                // prepare and play from the current cell.
                Debug.LogError("타겟에게 다가가지 못해 시전 취소");
                yield break;
            }

            // 만든 그리드로 다가간다
            mover.TryStartMoving(castableCoord);

            // 캐릭터 타입마다 다가가는 기준이 다르다
            if(charController != null)
            {
                // 캐릭터 같은 경우 동적으로 타겟이 변하기 때문에 점유표시해제
                mapManager.ReleaseOccupied(casterCharModel.ObjectID);
            }

            while (true)
            {
                // These conditions are checked only while the mover is idle, so passing through a
                // good cell mid-walk does not end the approach. If neither condition holds, the
                // mover is sent to the approach cell again.
                if (mover.IsMoving == false)
                {
                    if (casterCharModel.CurrentCoord.Equals(castableCoord) == true)
                    {
                        break;
                    }

                    if (this._isCastableRange(casterCharModel.CurrentCoord, targetCoord) == true)
                    {
                        break;
                    }

                    mover.TryStartMoving(castableCoord);
                }

                // A dead target is no longer tracked, and the caster keeps heading to the last
                // planned cell. A living target that changed cell triggers a fresh plan from the
                // caster's current cell, and the mover is redirected only if that plan succeeds.
                if (targetActorModel.IsAlive == true)
                {
                    if (targetActorModel.IsCurrentCoord(targetCoord) == false)
                    {
                        targetCoord = targetActorModel.CurrentCoord;
                        if (this._TryGetApproachableCoord(mapManager, casterCharModel.CurrentCoord, targetCoord, out castableCoord) == true)
                        {
                            mover.TryStartMoving(castableCoord);
                        }
                    }
                }

                yield return BehaviourSingleton<TimeManager>.Instance.WaitForTimeSpan(0.1f);
            }
            
            // After stopping, the caster turns toward the target's current position, which may
            // differ from the cell used for planning.
            mover.StopMoving();

            // 타겟의 방향으로 지정
            casterCharModel.ChangeFrontDirectionForTargetPosition(targetActorModel.CurrentPosition);
            casterView.SyncFrontDirection();

            // 몬스터 같은 경우 공격하는 도중 밀릴 수 있고 다가간 방향으로 사용하기 때문에 중간 점유 갱신
            if (charController != null)
            {
                mapManager.SetOccupied(casterCharModel.ObjectID, casterCharModel.CurrentCoord);
            }
        }

        /// <summary>
        /// Castable means within casting range and inside the configured approach sector around the
        /// target, as judged by HexHelper.IsInAngle. With range 3, distance 4 fails at once, while
        /// distance 2 passes only inside the angle. A range of MAP_CAST_GRID_RANGE treats every
        /// cell as castable.
        /// </summary>
        private bool _isCastableRange(HexCoord2 casterCoord, HexCoord2 targetCoord)
        {
            if (this._castableGridRange == MAP_CAST_GRID_RANGE)
            {
                return true;
            }

            int casterRange = casterCoord.Distance(targetCoord);
            if (casterRange > this._castableGridRange)
            {
                return false;
            }

            float casterSectorAngle = AppConfig.Instance.ApproachableSectorAngle;
            if (HexHelper.IsInAngle(casterCoord, targetCoord, casterSectorAngle) == false)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Tries the target's near side first. A caster with a smaller X than the target tries the
        /// left approach, then the right; any other caster tries right, then left. Both searches
        /// use a max range of 2 plus the casting range. Only when both fail does it fall back to
        /// taking another character's cell. On total failure it returns the caster's own cell.
        /// </summary>
        private bool _TryGetApproachableCoord(HexMapManager mapManager, HexCoord2 curCoord, HexCoord2 targetCoord, out HexCoord2 outHexCoord)
        {
            int maxRange = 2;

            // 거리 숫자가 다르고 행이 같으면 바로 스나치 하면 안된다. 
            // 예 : 적 최근거리 1, 아군 가까운 거리 2가 있고 같은 행이 기준인데 바로 스나치 하면 아군이 뺏김
            if (curCoord.X < targetCoord.X)
            {
                if (mapManager.TryGetLeftApproachingCoord(this._CharModel.ObjectID, curCoord, targetCoord, maxRange, this._castableGridRange, out outHexCoord) == true)
                {
                    return true;
                }

                if (mapManager.TryGetRightApproachingCoord(this._CharModel.ObjectID, curCoord, targetCoord, maxRange, this._castableGridRange, out outHexCoord) == true)
                {
                    return true;
                }
            }
            else
            {
                if (mapManager.TryGetRightApproachingCoord(this._CharModel.ObjectID, curCoord, targetCoord, maxRange, this._castableGridRange, out outHexCoord) == true)
                {
                    return true;
                }

                if (mapManager.TryGetLeftApproachingCoord(this._CharModel.ObjectID, curCoord, targetCoord, maxRange, this._castableGridRange, out outHexCoord) == true)
                {
                    return true;
                }
            }

            if (this._TrySnatchApproachingCoord(mapManager, targetCoord, out outHexCoord) == true)
            {
                return true;
            }

            outHexCoord = curCoord;
            return false;
        }
        /// <summary>
        /// Merges the object IDs found by sector searches on both sides of the target, between 2
        /// cells and the casting range. It keeps only living actors with a CharacterController,
        /// picks the one nearest the caster (preferring any enemy over any ally), and claims that
        /// character's cell for the caster with SetForcedOccupied.
        /// </summary>
        private bool _TrySnatchApproachingCoord(HexMapManager mapManager, HexCoord2 targetCoord, out HexCoord2 outHexCoord)
        {
            CharacterManager charManager = mapManager.WorldStageControllable.CharacterManager;

            int searchRange = 2;
            float casterSectorAngle = AppConfig.Instance.ApproachableSectorAngle;
            List<string> reachableSectorObj1 = new List<string>();
            List<string> reachableSectorObj2 = new List<string>();
            mapManager.TryGetSectorOccupyObjectList(targetCoord, rightSector: true, minGridRange: searchRange, maxGridRange: this._castableGridRange, angle: casterSectorAngle, objectIDsInSector: out reachableSectorObj1);
            mapManager.TryGetSectorOccupyObjectList(targetCoord, rightSector: false, minGridRange: searchRange, maxGridRange: this._castableGridRange, angle: casterSectorAngle, objectIDsInSector: out reachableSectorObj2);
            
            // Both sector searches, right and left, are merged into a single candidate set.
            reachableSectorObj2.AddRange(reachableSectorObj1);

            // Ally and enemy minimums are tracked separately. A strict less-than keeps the first
            // of equally near candidates, so with two enemies at distance 3, the one listed
            // earlier in TotalActorControllers wins.
            int minCoordDist = int.MaxValue;
            int minEnemyCoordDist = int.MaxValue;
            string minCandidateActorObjID = string.Empty;
            string minCandidateEnemyActorObjID = string.Empty;
            foreach (ActorController actorCtrl in charManager.TotalActorControllers)
            {
                ActorModel candidateActorModel = actorCtrl.ActorModel;
                if (candidateActorModel.IsAlive == false)
                {
                    continue;
                }
                if (reachableSectorObj2.Contains(candidateActorModel.ObjectID) == false)
                {
                    continue;
                }

                if (!(actorCtrl is CharacterController))
                {
                    continue;
                }
                CharacterController charCtrl = actorCtrl as CharacterController;
                CharacterModel candidateCharModel = charCtrl.CharacterModel;

                // Distance is measured from the candidate to the caster, not to the target.
                int coordDist = candidateActorModel.CurrentCoord.Distance(this._CharModel.CurrentCoord);

                if (candidateActorModel.IsTeamID(this._CharModel.TeamID) == true)
                {
                    if (coordDist < minCoordDist)
                    {
                        minCandidateActorObjID = candidateActorModel.ObjectID;
                        minCoordDist = coordDist;
                    }
                }
                else
                {
                    if (coordDist < minEnemyCoordDist)
                    {
                        minCandidateEnemyActorObjID = candidateActorModel.ObjectID;
                        minEnemyCoordDist = coordDist;
                    }
                }
            }

            // An enemy, when one was found, is chosen even if an ally is nearer: an enemy at
            // distance 4 beats an ally at distance 1.
            string selectedCandidateActorObjID = string.Empty;
            if (string.IsNullOrEmpty(minCandidateEnemyActorObjID) == false)
            {
                selectedCandidateActorObjID = minCandidateEnemyActorObjID;
            }
            else if (string.IsNullOrEmpty(minCandidateActorObjID) == false)
            {
                selectedCandidateActorObjID = minCandidateActorObjID;
            }

            CharacterController targetCharCtrl;
            // Succeeds only when the chosen ID resolves to a controller. The forced occupancy is
            // set before _MoveToTarget starts the mover. On failure the out value is the target's
            // cell and the method returns false.
            if (charManager.TryGetCtrl(selectedCandidateActorObjID, out targetCharCtrl) == true)
            {
                outHexCoord = targetCharCtrl.CharacterModel.CurrentCoord;
                mapManager.SetForcedOccupied(this._CharModel.ObjectID, outHexCoord);
                return true;
            }

            outHexCoord = targetCoord;
            return false;
        }


        /// <summary>
        /// Linear scan for the CharacterModel closest to centerPosition by squared world distance,
        /// skipping actors under an attack ban. With findSpecificTeam, it keeps only candidates
        /// whose IsTeamID(TeamID) equals findSameTeam, so false selects the other teams. Squared
        /// distance gives the same order as true distance without a square root. Ties keep the
        /// earlier candidate.
        /// </summary>
        protected bool _TryFindNearestModel(CharacterManager charManager, Vector3 centerPosition, out CharacterModel nearestModel, bool findSpecificTeam = false, string TeamID = "", bool findSameTeam = false)
        {
            nearestModel = null;
            foreach (ActorController actorCtrl in charManager.TotalActorControllers)
            {
                // Actors whose model is not a CharacterModel are skipped.
                CharacterModel candidateModel = actorCtrl.ActorModel as CharacterModel;
                if (candidateModel == null)
                {
                    continue;
                }

                if (findSpecificTeam == true)
                {
                    if (candidateModel.IsTeamID(TeamID) != findSameTeam)
                    {
                        continue;
                    }
                }

                if (candidateModel.IsUnderAttackedBan() == true)
                {
                    continue;
                }

                if (nearestModel == null)
                {
                    nearestModel = candidateModel;
                    continue;
                }

                // 행/열 차이중 각 팀 가까운 순서가 가장 중요하므로 sqr 길이로 비교 고려
                float curNearestDist = Vector3Helper.GetSquareDistance(nearestModel.CurrentPosition, centerPosition);
                float candidateDist = Vector3Helper.GetSquareDistance(actorCtrl.ActorModel.CurrentPosition, centerPosition);

                if(candidateDist < curNearestDist)
                {
                    nearestModel = candidateModel;
                }
            }

            return nearestModel != null;
        }
        /// <summary>
        /// Nearest character that is not on casterTeamID.
        /// </summary>
        protected bool _TryFindNearestEnemyModel(CharacterManager charManager, Vector3 centerPosition, string casterTeamID, out CharacterModel nearestEnemy)
        {
            return this._TryFindNearestModel(charManager, centerPosition, out nearestEnemy, findSpecificTeam: true, TeamID: casterTeamID, findSameTeam: false);
        }

        /// <summary>
        /// Wraps the model search and returns the found object ID. It returns false when nothing
        /// was found or when the found model's ID is empty.
        /// </summary>
        protected bool _TryFindLowestHpObjectIDInTeam(CharacterManager charManager, CharacterModel casterCharModel, out string foundCharObjID)
        {
            foundCharObjID = string.Empty;
            CharacterModel foundCharModel;
            if (this._TryFindLowestHpTargetInTeam(charManager, casterCharModel, out foundCharModel) == true)
            {
                foundCharObjID = foundCharModel.ObjectID;
            }
            return !String.IsNullOrEmpty(foundCharObjID);
        }
        /// <summary>
        /// Scans for the living, current-wave character on the caster's team with the lowest
        /// HealthPoint; the caster itself qualifies. Ties keep the earlier actor: with HP 50, 30,
        /// 30, the first 30 is returned.
        /// </summary>
        protected bool _TryFindLowestHpTargetInTeam(CharacterManager charManager, CharacterModel casterCharModel, out CharacterModel foundCharModel)
        {
            var totalActors = charManager.TotalActorControllers;
            CharacterModel lowHpTargetModel = null;

            foundCharModel = null;
            foreach (var actor in totalActors)
            {
                CharacterModel targetCharModel = actor.ActorModel as CharacterModel;
                if (targetCharModel == null)
                {
                    continue;
                }

                if (targetCharModel.IsTeamID(casterCharModel.TeamID) == false)
                {
                    continue;
                }

                if (targetCharModel.IsAlive == false)
                {
                    continue;
                }

                if (targetCharModel.IsInCurrentWave == false)
                {
                    continue;
                }

                if (lowHpTargetModel == null)
                {
                    lowHpTargetModel = targetCharModel;
                    continue;
                }

                if (targetCharModel.HealthPoint < lowHpTargetModel.HealthPoint)
                {
                    lowHpTargetModel = targetCharModel;
                    continue;
                }
            }

            if (lowHpTargetModel == null)
            {
                foundCharModel = null;
                return false;
            }

            foundCharModel = lowHpTargetModel;
            return true;
        }
        /// <summary>
        /// Per-play context passed to every stage: the caster's model, view and mover, the chosen
        /// world position, the main and sub target IDs, and world access for the managers.
        /// </summary>
        public class ActionSkillPlayInfo
        {
            public CharacterModel CharModel;
            public CharacterView CharView;
            public HexMover Mover;
            public Vector3 SelectedPosition;
            public List<string> TargetObjectIDs { get; set; }
            public List<string> SubTargetObjectIDs { get; set; }
            public IWorldStageControllable WorldStageControllable;
        }
        /// <summary>
        /// Targeting parameters of a skill. The search sizes are raw values from data; MainAreaSize
        /// and SubAreaSize turn them into the size handed to EllipseAreaChecker.
        /// </summary>
        public class ActionSkillTargetSearchInfo
        {
            public bool IsAOESkill = false;
            public bool IsSingleTarget = false;
            public bool IsIgnoreSelf = true;
            public bool IsIgnoreEnemy = false;
            public bool IsIgnoreSameTeam = false;
            public bool IsTargetOwnSelf = false;

            public int MainSearchSize = 0;
            public ActionSkillAreaType MainAreaType;
            public ActionSkillTargetType MainTargetType = ActionSkillTargetType.SINGLE;

            public int SubSearchSize = 0;
            public ActionSkillTargetType SubTargetType;
            public ActionSkillAreaType SubAreaType;

            // 1 : central row
            public float MainAreaSize
            {
                get
                {
                    // A single target always uses size 1. Multi targets clamp the data: below 1
                    // becomes 1 for CIRCLE or 3 for DIRECTIVITY, above 7 becomes 7, and 1 to 7 is
                    // used as is. For example, 0 with CIRCLE gives 1, 9 gives 7 and 4 gives 4. A
                    // size below 1 with any other area type is returned unchanged. Other target
                    // types give 0.
                    if (this.MainTargetType == ActionSkillTargetType.SINGLE)
                    {
                        return 1.0f;
                    }

                    if (this.MainTargetType == ActionSkillTargetType.MULTI)
                    {
                        // 사이즈 데이터가 음수 or 0인 경우 기본값 적용
                        if (this.MainSearchSize < 1)
                        {
                            if (this.MainAreaType == ActionSkillAreaType.CIRCLE)
                            {
                                return 1f;
                            }

                            if (this.MainAreaType == ActionSkillAreaType.DIRECTIVITY)
                            {
                                return 3f;
                            }
                        }
                        else if(this.MainSearchSize > 7)
                        {
                            // 확장한 수치가 7을 초과하면 7로 제한(7 2 7 = 16명)
                            return 7f;
                        }

                        return this.MainSearchSize;
                    }

                    return 0f;
                }
            }
            public float SubAreaSize
            {
                get
                {
                    // Uses the same clamping as MainAreaSize but has no SINGLE case. Any target
                    // type other than MULTI, SINGLE included, yields 0, matching IsUseSubTargeting
                    // being false.
                    if (this.SubTargetType == ActionSkillTargetType.MULTI)
                    {
                        // 사이즈 데이터가 음수 or 0인 경우 기본값 적용
                        if (this.SubSearchSize < 1)
                        {
                            if (this.SubAreaType == ActionSkillAreaType.CIRCLE)
                            {
                                return 1f;
                            }

                            if (this.SubAreaType == ActionSkillAreaType.DIRECTIVITY)
                            {
                                return 3f;
                            }
                        }
                        else if (this.SubSearchSize > 7)
                        {
                            // 확장한 수치가 7을 초과하면 7로 제한
                            return 7f;
                        }

                        return this.SubSearchSize;
                    }
                    return 0f;
                }
            }

            /// <summary>
            /// Sub-targeting is on only for MULTI sub targets.
            /// </summary>
            public bool IsUseSubTargeting
            {
                get { return this.SubTargetType == ActionSkillTargetType.MULTI; }
            }

            /// <summary>
            /// Builds the checker centered on orgPos, using only x and y. For DIRECTIVITY the
            /// direction is the unit vector from caster to origin: a caster at (0,0) and origin at
            /// (3,4) gives (0.6,0.8). Other area types pass a zero direction, as does an origin
            /// equal to the caster's position, which Normalize leaves at zero.
            /// </summary>
            public Telreto.ProjectD.Framework.EllipseAreaChecker GetEllipseMainArea(Vector3 orgPos, Vector3 casterPos)
            {
                var dir = Vector3.zero;
                if (this.MainAreaType == ActionSkillAreaType.DIRECTIVITY)
                {
                    dir = orgPos - casterPos;
                    dir.Normalize();
                }
                return new Telreto.ProjectD.Framework.EllipseAreaChecker(this.MainAreaSize, orgPos.x, orgPos.y, dir);
            }
            public Telreto.ProjectD.Framework.EllipseAreaChecker GetEllipseSubArea(Vector3 orgPos, Vector3 casterPos)
            {
                var dir = Vector3.zero;
                if (this.SubAreaType == ActionSkillAreaType.DIRECTIVITY)
                {
                    dir = orgPos - casterPos;
                    dir.Normalize();
                }
                return new Telreto.ProjectD.Framework.EllipseAreaChecker(this.SubAreaSize, orgPos.x, orgPos.y, dir);
            }


        }
        /// <summary>
        /// Waits one frame, raises the emphasis start event, waits
        /// ActionSkillEmphasisStartDuration, then raises the progress event. The waits happen even
        /// when IsEmphasisOn is false.
        /// </summary>
        protected IEnumerator _StartSkillEmphasis(ActionSkillPlayInfo playInfo, string faceId)
        {
            yield return null;
            CharacterView charView = playInfo.CharView;
            CharacterModel charModel = playInfo.CharModel;

            // 기술 캐스터의 영역 강조 이벤트 처리
            string emphasisID = string.Empty;
            // A skill that ignores enemies gets the allies emphasis, and any other skill gets the
            // enemies one.
            if (this.SearchInfo.IsIgnoreEnemy)
            {
                emphasisID = this._skillElementalProto.TargetAlliesEmphasisID;
            }
            else
            {
                emphasisID = this._skillElementalProto.TargetEnemiesEmphasisID;
            }

            if (this.IsEmphasisOn == true)
            {
                // 이모트 및 이펙트 나오게 처리
                ObjectEventManager.RaiseEvent(
                    new ActionSkillEmphasisStartEvent(
                        charModel.ObjectID, 
                        this.ActionSkillID, 
                        this.SearchInfo, 
                        playInfo, 
                        faceId, 
                        emphasisID));
            }
            

            // 기존에 진행 중인 강조 이벤트 처리 
            var appConfig = AppConfig.Instance;
            yield return new WaitForSeconds(appConfig.ActionSkillEmphasisStartDuration);
            
            if (this.IsEmphasisOn == true)
            {
                // 이모트 및 이펙트 나오게 처리
                ObjectEventManager.RaiseEvent(
                    new ActionSkillEmphasisProgressEvent(
                        charModel.ObjectID, 
                        this.ActionSkillID, 
                        playInfo));
            }
        }
        /// <summary>
        /// Waits the given number of seconds, then raises the end event unless emphasis is off.
        /// </summary>
        protected IEnumerator _EndSkillEmphasis(ActionSkillPlayInfo playInfo, float duration)
        {
            yield return new WaitForSeconds(duration);

            CharacterModel charModel = playInfo.CharModel;
            if (this.IsEmphasisOn == true)
            {
                ObjectEventManager.RaiseEvent(
                    new ActionSkillEmphasisEndEvent(
                        charModel.ObjectID, 
                        this.ActionSkillID, 
                        playInfo));
            }  
        }


        /// <summary>
        /// Typed lookup in the proto's skill-type data; returns null without a proto.
        /// </summary>
        protected T _GetSkillTypeData<T>(string key) where T : class
        {
            if (this._actionSkillProto == null)
            {
                return null;
            }
            return this._actionSkillProto.GetSkillTypeData<T>(key);
        }
        protected bool _TryGetSkillTypeData<T>(string key, out T outVal) where T : class
        {
            if (this._actionSkillProto == null)
            {
                outVal = null;
                return false;
            }
            return this._actionSkillProto.TryGetSkillTypeData<T>(key, out outVal);
        }
        /// <summary>
        /// Parses through the float overload and truncates toward zero: "2.9" gives 2 and "-1.5"
        /// gives -1. It fails with 0 when the key is missing or the text is not a number.
        /// </summary>
        protected bool _TryGetSkillNumData(string key, out int outVal)
        {
            float outFloat;

            if (this._TryGetSkillNumData(key, out outFloat) == false)
            {
                outVal = 0;
                return false;
            }

            outVal = (int)outFloat;
            return true;
        }
        /// <summary>
        /// Reads the value as a string and parses it with float.TryParse, which uses the current
        /// culture's number format. A missing proto, a missing key or unparsable text all return
        /// false with 0.
        /// </summary>
        protected bool _TryGetSkillNumData(string key, out float outVal)
        {
            outVal = 0.0f;
            String str = "0";

            if (this._actionSkillProto == null)
            {
                return false;
            }

            if (this._actionSkillProto.TryGetSkillTypeData<string>(key, out str) == false)
            {
                outVal = 0.0f;
                return false;
            }
            
            if (float.TryParse(str, out outVal) == false)
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Expands the format stored under key for this skill's element. It returns true whenever
        /// the key exists, even when the expanded ID is not in the effect table; that case is only
        /// logged.
        /// </summary>
        protected bool _TryGetSkillTypeEffectID(string key, out string outEffectID)
        {
            string effectIDformat = string.Empty;
            if (this._TryGetSkillTypeData<string>(key, out effectIDformat) == false)
            {
                outEffectID = string.Empty;
                return false;
            }

            outEffectID = _MakeEffectID(effectIDformat);
            EffectTable effectTable = BehaviourSingleton<TableManager>.Instance.EffectTable;
            if (effectTable.Contains(outEffectID) == false)
            {
                Debug.LogErrorFormat("실제 이팩트 정보 없음 : {0}", outEffectID);
            }

            return true;
        }
        /// <summary>
        /// Formats effectIDformat with the element's convention string as its single argument. With
        /// no convention for ElementalType the result is an empty string, not the unfilled format.
        /// </summary>
        protected string _MakeEffectID(string effectIDformat)
        {
            // 이펙트 아이디 생성
            ElementEffectIDConventionTable table = BehaviourSingleton<TableManager>.Instance.ElementEffectIDConventionTable;
            string efectIDConvertion = string.Empty;
            if (table.TryGetElementEffectIDConvention(this.ElementalType, out efectIDConvertion) == false)
            {
                return string.Empty;
            }

            return string.Format(effectIDformat, efectIDConvertion);
        }

        /// <summary>
        /// Builds a projectile bound to source and target actors plus the damage to deliver, then
        /// requests its creation by event. The shoot point moves along X by ShootPos.x times the
        /// facing: with ShootPos.x 0.5 and FrontDirection.x -1, it sits 0.5 left of the caster.
        /// ShootPos.z goes into the delta position either way.
        /// </summary>
        protected void _MakeActorToActorProjectile(Telreto.ProjectD.Framework.Protos.ProjectileProto projectileProto, Telreto.ProjectD.Framework.Models.CharacterModel fromModel, Telreto.ProjectD.Framework.Models.CharacterModel toModel, DamageModel damageModel, IRangeMatchable rangeMatch, bool fromShootPosition = true)
        {
            ProjectileModel projectileModel = this._BaseProjectileModel(projectileProto, rangeMatch);
            projectileModel.BindSourceActorModel(fromModel);
            projectileModel.BindTargetActorModel(toModel);
            projectileModel.SetSourcePosition(fromModel.CurrentPosition);

            if (fromShootPosition == true)
            {
                Vector3 shootPos = fromModel.CurrentPosition;
                shootPos.x = shootPos.x + (fromModel.ShootPos.x * fromModel.FrontDirection.x);
                projectileModel.SetShootPosition(shootPos);
            }
            else
            {
                projectileModel.SetShootPosition(fromModel.CurrentPosition);
            }
            
            Vector3 deltaPos = Vector3.zero;
            deltaPos.z += fromModel.ShootPos.z;
            projectileModel.SetDeltaPosition(deltaPos);

            projectileModel.SetDamageModel(damageModel);

            // 사라지기 직전에 투사체 생성을 요청해야함
            ObjectEventManager.RaiseEvent(new CreateProjectileObjectEvent(projectileModel));
        }

        /// <summary>
        /// Position-to-position variant: no actors and no damage, a position range matcher in place
        /// of the actor one, and nothing at all for a null proto.
        /// </summary>
        protected void _MakeProjectile(Telreto.ProjectD.Framework.Protos.ProjectileProto projectileProto, Vector3 basePos, Vector3 worldDeltaPos, Vector3 to, IPositionRangeMatchable rangeMatch)
        {
            if (projectileProto == null)
            {
                return;
            }

            ProjectileModel projectileModel = this._BaseProjectileModel(projectileProto, null);
            projectileModel.BindPositionRangeMatchable(rangeMatch);
            projectileModel.SetStartPosition(basePos, worldDeltaPos);
            projectileModel.SetTargetPosition(to);

            // 사라지기 직전에 투사체 생성을 요청해야함
            ObjectEventManager.RaiseEvent(new CreateProjectileObjectEvent(projectileModel));
        }
        /// <summary>
        /// Shared setup: the object ID is derived from the projectile ID, and the proto and actor
        /// range matcher are bound.
        /// </summary>
        private ProjectileModel _BaseProjectileModel(ProjectileProto projectileProto, IRangeMatchable rangeMatch)
        {
            ProjectileModel projectileModel = new ProjectileModel();
            projectileModel.MakeObjectID(projectileProto.ProjectileID);
            projectileModel.BindProjectileProto(projectileProto);
            projectileModel.BindRangeMatchable(rangeMatch);

            return projectileModel;
        }

        /// <summary>
        /// Builds a DamageModel from the base damage and scale and hands it to the overload below,
        /// which adds the element, the damage type and the caster's multiplier.
        /// </summary>
        protected void _ApplyDamageModel(CharacterModel casterCharModel, CharacterModel targetCharModel, float baseDamage, float damageScale)
        {
            DamageModel damageModel = new DamageModel(baseDamage, casterCharModel, false);
            damageModel.SetAttackScale(damageScale);

            this._ApplyDamageModel(casterCharModel, targetCharModel, damageModel);
        }
        /// <summary>
        /// Stamps this skill's element and the SkillDamage type. It then takes the caster's
        /// multiplier from GetAndResetSkillDamageMultipler and applies it only when it differs from
        /// 1.0. A target under an attack ban gets no damage event but still gets the hit effect. A
        /// null target does nothing.
        /// </summary>
        protected void _ApplyDamageModel(CharacterModel casterCharModel, CharacterModel targetCharModel, DamageModel damageModel)
        {
            if (targetCharModel == null)
            {
                return;
            }

            damageModel.SetElementalType(this.ElementalType);
            damageModel.SetDamageType(DamageType.SkillDamage);

            // 기술에 바인드된 캐릭터모델의 데미지 계수 획득 및 초기화
            float totalMultipler = casterCharModel.GetAndResetSkillDamageMultipler();
            if (totalMultipler != 1.0f)
            {
                damageModel.SetTotalMultiplier(totalMultipler);
            }

            if (targetCharModel.IsUnderAttackedBan() == false)
            {
                ObjectEventManager.RaiseEvent(new ActionSkillDamageObjectEvent(casterCharModel.ObjectID, this.ActionSkillID, targetCharModel.ObjectID, damageModel));
            }

            if (string.IsNullOrEmpty(this._HitEffectID) == false)
            {
                ObjectEventManager.RaiseEvent(new CreateActorEffectObjectEvent(this._HitEffectID, targetCharModel.ObjectID));
            }
        }
        /// <summary>
        /// Variant with a caller-chosen hit effect that never reads the caster's multiplier. The
        /// DamageModel overload below also leaves the element and damage type as the caller set
        /// them.
        /// </summary>
        protected void _ApplyDamageModelWithEffect(CharacterModel casterCharModel, CharacterModel targetCharModel, float baseDamage, float damageScale, string hitEffectID)
        {
            DamageModel damageModel = new DamageModel(baseDamage, casterCharModel, false);
            damageModel.SetElementalType(this.ElementalType);
            damageModel.SetDamageType(DamageType.SkillDamage);
            damageModel.SetAttackScale(damageScale);

            this._ApplyDamageModelWithEffect(casterCharModel, targetCharModel, damageModel, hitEffectID);
        }
        protected void _ApplyDamageModelWithEffect(CharacterModel casterCharModel, CharacterModel targetCharModel, DamageModel damageModel, string hitEffectID)
        {
            if (targetCharModel == null)
            {
                return;
            }

            if (targetCharModel.IsUnderAttackedBan() == false)
            {
                ObjectEventManager.RaiseEvent(new ActionSkillDamageObjectEvent(casterCharModel.ObjectID, this.ActionSkillID, targetCharModel.ObjectID, damageModel));
            }

            if (string.IsNullOrEmpty(hitEffectID) == false)
            {
                ObjectEventManager.RaiseEvent(new CreateActorEffectObjectEvent(hitEffectID, targetCharModel.ObjectID));
            }
        }

        protected void _CancelActionSkill(string targetObjID)
        {
            ObjectEventManager.RaiseEvent(new ActionSkillCancelObjectEvent(targetObjID, string.Empty));
        }

        /// <summary>
        /// Creates an area effect at SelectedPosition facing right, carrying the caster, this
        /// skill's element, the duration and the affect value, and queues it with the world's
        /// AoeManager.
        /// </summary>
        protected void _MakeAOE(string aoeID, ActionSkillPlayInfo playInfo, float duration, float affectValue = 0.0f)
        {
            AoeModel aoeModel = new AoeModel(aoeID);
            aoeModel.SetCasterCharacterModel(playInfo.CharModel);  // 어떤 모델이 aoeModel 만들었는지 정보 설정
            aoeModel.InitObjectID(aoeID, playInfo.SelectedPosition, Vector3.right);
            aoeModel.SetElementalType(this.ElementalType);
            aoeModel.SetDuration(duration);
            aoeModel.SetAffectValue(affectValue);

            AoeManager areaOfEffectManager = playInfo.WorldStageControllable.AreaOfEffectManager;
            areaOfEffectManager.AsyncAddAreOfEffect(aoeModel);  // 해당 매니저에서 생성 및 관리
        }
    }
}
