/*
 * Drives one battle character by pairing a CharacterModel, which holds state, targets and stats,
 * with a CharacterView that mirrors it on screen, plus an optional HexMoverController for grid
 * approach. Incoming object events are routed by TransmitEvent to handlers that change the model's
 * state, move the character or adjust visuals. Each state coroutine loops while _TryUpdateThinking
 * accepts its state and pauses through _WaitForThinking. When it finishes, it calls ChangeState on
 * the model to hand control to the next state. Movement runs through the inherited _mover, used as
 * a HexMover for grid moves, and its start and stop callbacks keep the model and view moving
 * together.
 */
namespace Telreto.ProjectD.Framework.Controllers
{
    using System.Collections;
    using System.Collections.Generic;
    using Events;
    using Models;
    using Pools;
    using States;
    using Types;
    using UnityEngine;
    using Views;

    /// <summary>
    /// Nearly every member dereferences CharacterModel, CharacterView or WorldStageControllable
    /// without a null check, so BindCharacterModel, BindCharacterView and the stage binding must
    /// happen before events arrive or thinking starts.
    /// </summary>
    public class CharacterController : ActorController
    {
        /// <summary>
        /// Cleared the first time _OnStateMoving finds a target, so FirstTargetingObjectEvent is
        /// raised at most once per controller instance; nothing in this class sets it back to true,
        /// including resurrection.
        /// </summary>
        private bool _isFirstTarget = true;
        /// <summary>
        /// State ID saved when an action skill starts; _OnStateActionPlaying reads it to choose
        /// which state to return to once the skill finishes.
        /// </summary>
        private string _prevCharacterState;

        /// <summary>
        /// Serialized but hidden in the inspector; it is separate from
        /// CharacterModel.DefaultAttackModel, which the state coroutines use.
        /// </summary>
        [HideInInspector]
        [SerializeField]
        private DefaultAttackModel _defaultAttack;

        /// <summary>
        /// Backing field for CharacterModel, set only by BindCharacterModel; Represent is the one
        /// place that tolerates it being null.
        /// </summary>
        private CharacterModel _charModel;
        /// <summary>
        /// Both component caches start null and are filled by GetComponent on first access of
        /// DamageController or ConditionController.
        /// </summary>
        private InGameCharDamageController _cachedDamageController;
        private InGameCharConditionController _cachedConditionController;

        /// <summary>
        /// Level-load timestamp of the last thinking tick; _OnStartThinking and every
        /// _WaitForThinking overload reset it so the next tick can report the real elapsed time to
        /// UpdateTimeForAI.
        /// </summary>
        private float _prevThinkingTime;

        /// <summary>
        /// May come from serialization or from BindHexMoverController; every use is null-checked,
        /// and without it approach and position checks report success (see _isApproachingDone and
        /// _currentPositionValid).
        /// </summary>
        [SerializeField]
        private HexMoverController _hexMoverController;
        /// <summary>
        /// Set on entering APPROACHING and consumed by _OnStateSkillWaiting, which passes it to
        /// SetWaitDelay and clears it, so only the first skill wait after an approach receives
        /// true.
        /// </summary>
        protected bool _ignoreDefaultAttackDelay;

        public CharacterController()
        {
        }

        /// <summary>
        /// Returns an empty string while no model is bound, because _OnRepresent reads
        /// CharacterModel.BoundWidgetCount unguarded.
        /// </summary>
        public override string Represent()
        {
            if (this.CharacterModel == null)
            {
                return string.Empty;
            }

            return this._OnRepresent();
        }

        protected override string _OnRepresent()
        {
            return "* widget:" + this.CharacterModel.BoundWidgetCount;
        }

        /// <summary>
        /// Mover callbacks are attached here and detached in _OnDestroy; _mover must already exist
        /// when Awake runs.
        /// </summary>
        protected override void _OnAwake()
        {
            this._BindMoverEvents();
        }

        protected override void _OnDestroy()
        {
            this._UnbindMoverEvents();
        }

        /// <summary>
        /// Fires the start trigger only when stage loading is complete: LoadingType "stage" with
        /// Progress 10 of TotalProgess 10 triggers it, while 9 of 10 or any other loading type does
        /// nothing.
        /// </summary>
        private void _OnLoadingProgressChanged(LoadingProgressChangedObjectEvent eventObj)
        {
            if ((eventObj.LoadingType == "stage")
                && (eventObj.Progress == eventObj.TotalProgess))
            {
                this.CharacterModel.RaiseStartTrigger();
            }
        }

        protected override void _OnTargetDirectionUpdated(Vector3 dir)
        {
            // The front direction is read before the base call so the comparison uses the facing
            // from before this update.
            Vector3 prevFrontDir = this.CharacterModel.FrontDirection;
            base._OnTargetDirectionUpdated(dir);

            // Flips only when the old and new x components have opposite signs: old x 1 and new x
            // -0.5 give -0.5, so the character turns; if either x is 0 the product is 0 and the
            // facing is kept.
            if (prevFrontDir.x * dir.x < 0f)
            {
                this.CharacterModel.ChangeFrontDirection(dir);
                this.CharacterView.SyncFrontDirection();
            }
        }

        /// <summary>
        /// Keeps the typed pool for CharacterPool and also registers it with the base class as the
        /// generic object pool.
        /// </summary>
        public void BindCharacterPool(CharacterPool charPool)
        {
            this.CharacterPool = charPool;
            this.BindObjectPool(charPool);
        }

        public CharacterPool CharacterPool { get; private set; }

        /// <summary>
        /// Runs when thinking starts, including after resurrection through StartThinking.
        /// </summary>
        protected override void _OnStartThinking()
        {
            // The hex controller gets the move speed, the human-team flag and a grid range equal
            // to the default attack range, the same range _OnStateApproaching sets again later.
            if (this._hexMoverController != null)
            {
                int moveRange = this.CharacterModel.DefaultAttackRange;
                this._hexMoverController.Prepare(this.CharacterModel.MoveSpeed, this.CharacterModel.TeamModel.IsHumanTeam);
                this._hexMoverController.SetGridRange(moveRange);
            }

            // Resets the timestamp so the first UpdateTimeForAI interval is measured from now and
            // not from an earlier run or from level load.
            this._prevThinkingTime = Time.timeSinceLevelLoad;
            this.CharacterModel.Start();
        }

        protected override void _OnStateChanged()
        {
            // Every state change gives the model a chance to act on a death that was reserved
            // while another state was running.
            this.CharacterModel.CheckDieReserved();
        }

        /// <summary>
        /// Type tests run in order and the first match handles the event; only events matching none
        /// of them reach base.TransmitEvent, so a listed type is never seen by the base handler.
        /// </summary>
        public override void TransmitEvent(ObjectEvent baseEvent)
        {
            if (baseEvent is ActorWoundedObjectEvent)
            {
                this._OnActorWounded(baseEvent as ActorWoundedObjectEvent);
            }
            else if (baseEvent is ActorConditionObjectEvent)
            {
                this._OnCharacterConditionChanged(baseEvent as ActorConditionObjectEvent);
            }
            else if (baseEvent is CharacterKnockBackObjectEvent)
            {
                this._OnCharacterKnockBack(baseEvent as CharacterKnockBackObjectEvent);
            }
            else if (baseEvent is Telreto.ProjectD.Content.Events.TeamDefeatedObjectEvent)
            {
                this._OnTeamDefeated(baseEvent as Telreto.ProjectD.Content.Events.TeamDefeatedObjectEvent);
            }
            else if (baseEvent is CharacterTargetBoundObjectEvent)
            {
                this._ReTargettingSkillTarget(baseEvent as CharacterTargetBoundObjectEvent);
            }
            else if (baseEvent is CharacterResurrectObjectEvent)
            {
                this._OnCharacterResurrect(baseEvent as CharacterResurrectObjectEvent);
            }
            else if (baseEvent is LoadingProgressChangedObjectEvent)
            {
                this._OnLoadingProgressChanged(baseEvent as LoadingProgressChangedObjectEvent);
            }
            else if (baseEvent is ActionSkillStartObjectEvent)
            {
                this._StartActionSkillThinking();
            }
            else if (baseEvent is ActionSkillEndObjectEvent)
            {
                // A finished action skill always resets the action points.
                this.CharacterModel.ResetActionPoint();
            }
            else if (baseEvent is ActionSkillCancelObjectEvent)
            {
                var cancelEvent = baseEvent as ActionSkillCancelObjectEvent;

                // A cancel resets the points only when it carries a penalty; with NoPenalty the
                // accumulated points are kept.
                if (cancelEvent.NoPenalty == false)
                {
                    this.CharacterModel.ResetActionPoint();
                }
            }
            else if (baseEvent is FocusCharacteChangedObjectEvent)
            {
                this._OnFocusCharacteChanged(baseEvent as FocusCharacteChangedObjectEvent);
            }           
            else if (baseEvent is CharacterTargetBindObjectEvent)
            {
                this._OnCharacterTargetBind(baseEvent as CharacterTargetBindObjectEvent);
            }
            else if (baseEvent is WaveStateChangedObjectEvent)
            {
                this._OnWaveStateChanged(baseEvent as WaveStateChangedObjectEvent);
            }
            else if (baseEvent is ActorHighlightEvent)
            {
                this._OnActorHighlightEvent(baseEvent as ActorHighlightEvent);
            }
            else if (baseEvent is ActorUnhighlightEvent)
            {
                this._OnActorUnhighlightEvent(baseEvent as ActorUnhighlightEvent);
            }
            else
            {
                base.TransmitEvent(baseEvent);
            }
        }

        private void _StartActionSkillThinking()
        {
            // StateID must be read before ChangeState, otherwise the saved value would already be
            // ACTION_PLAYING.
            this._prevCharacterState = this.CharacterModel.StateID;
            this.CharacterModel.ChangeState(CharacterState.ACTION_PLAYING);
            // Action skills stay disabled until _OnStateActionPlaying re-enables them when the
            // skill ends.
            this.CharacterModel.SetActionSkillEnable(false);
        }

        /// <summary>
        /// Mirrors the last highlight or unhighlight event received through TransmitEvent.
        /// </summary>
        public bool Highlighted { get; private set; }

        private void _OnActorHighlightEvent(ActorHighlightEvent ev)
        {
            this.Highlighted = true;
            this.CharacterView.SetHighlightLayer(true);

            // The outline is shown only when the event asks for it, but _OnActorUnhighlightEvent
            // hides it unconditionally.
            if (ev.IsOutLine)
            {
                this.CharacterView.ShowOutLine();
            }
        }

        private void _OnActorUnhighlightEvent(ActorUnhighlightEvent ev)
        {
            this.Highlighted = false;
            this.CharacterView.SetHighlightLayer(false);
            this.CharacterView.HideOutLine();
        }

        /// <summary>
        /// Reacts only for human-team characters; whatever the wave state, a human character ends
        /// by syncing its UI views and raising CharActionSkillEnableChangedWindowEvent.
        /// </summary>
        private void _OnWaveStateChanged(WaveStateChangedObjectEvent ev)
        {
            //* 현재는 웨이브 적용이 사용자 캐릭터에만 구현되어 있음
            if (this.CharacterModel.TeamModel.IsHumanTeam)
            {


                if (ev.WaveState.Equals(WaveState.WAVE_ENTER))
                {
                    // Entering a wave restores normal speed, which undoes the doubled speed set at
                    // MOVE_START for later waves.
                    this.CharacterModel.IsInCurrentWave = true;
                    this._hexMover.SetMovingSpeed(this.CharacterModel.MoveSpeed);
                    // The field starts empty and is set only when a running effect is spawned, so
                    // an empty ID means no effect has been created yet.
                    if (string.IsNullOrEmpty(_waveRunningEffectObjID) == false)
                    {
                        this.WorldStageControllable.EffectManager.ReserveToRemoveObjectByID(_waveRunningEffectObjID);
                    }
                }

                if (ev.WaveState.Equals(WaveState.WAVE_END))
                {
                    this.CharacterModel.IsInCurrentWave = false;
                }

                if (ev.WaveState.Equals(WaveState.MOVE_START))
                {
                    // MOVE_START puts the character into MOVING, whose coroutine walks it toward
                    // the enemy base.
                    this.CharacterModel.ChangeState(CharacterState.MOVING);

                    // Wave index 0 moves at normal speed; later waves move at double speed, for
                    // example MoveSpeed 3 becomes 6, and show the running effect.
                    if (ev.CurrentWaveIndex > 0)
                    {
                        this._hexMover.SetMovingSpeed(this.CharacterModel.MoveSpeed * 2f);

                        // The effect is bound to this actor and its transform so it follows the
                        // character, and its ID is kept so WAVE_ENTER can remove it.
                        var eff = new EffectModel();
                        eff.MakeObjectID("wave_running_000_common_01");
                        eff.BindActorObjectID(this.CharacterModel.ObjectID);
                        eff.BindTargetTransform(this.transform);
                        eff.InitFrontDirection(this.CharacterModel.FrontDirection);
                        this._waveRunningEffectObjID = eff.ObjectID;
                        this.WorldStageControllable.EffectManager.AsyncAddEffect(eff);
                    }
                    else
                    {
                        this._hexMover.SetMovingSpeed(this.CharacterModel.MoveSpeed);
                    }
                }

                this.CharacterModel.SyncAllUIViews();
                WindowEventManager.RaiseEvent(new Telreto.ProjectD.Content.Events.CharActionSkillEnableChangedWindowEvent(this.CharacterModel.ObjectID));
            }
        }

        private void _OnCharacterTargetBind(CharacterTargetBindObjectEvent ev)
        {
            // Re-targeting is considered only while the character is still walking (APPROACHING or
            // MOVING); in other states the bind event is ignored.
            if(!this.CharacterModel.IsInStateIDs(new[] { CharacterState.APPROACHING, CharacterState.MOVING }))
            {
                return;
            }

            var targetingManager = this.WorldStageControllable.CharacterTargetingManager;
            //* 새로운 타겟이 잡혔을 때 먼저 잡힌 상대가 다수일 경우 Rebound 시킴
            var approacherCount = targetingManager.MeleeApproacherCount(this.CharacterModel.ObjectID)
                                  + targetingManager.RangeApproacherCount(this.CharacterModel.ObjectID);

            // With three or more approachers in total, for example two melee and one ranged, the
            // current target is dropped and a fresh one requested; if none is found, the character
            // is left without a target.
            if (approacherCount >= 3)
            {
                CharacterModel.UnbindTargetActorModel();
                
                if (this._TrySelectInteractableTarget(out var newTarget))
                {
                    this.SetTargetModel(newTarget);
                }
            }
        }

        private void _OnFocusCharacteChanged(FocusCharacteChangedObjectEvent ev)
        {
            // Footing is shown for the focused character and always for bosses; every other
            // character hides it.
            if (ev.FocusCharObjID == this.CharacterModel.ObjectID || this.CharacterModel.IsBoss)
            {
                this.CharacterView.SetFootingAble(true);
            }
            else
            {
                this.CharacterView.SetFootingAble(false);
            }
        }

        private void _OnCharacterResurrect(CharacterResurrectObjectEvent e)
        {
            // The event carries the resurrected model, so a controller acts only when the object
            // IDs match.
            if (this.CharacterModel.ObjectID != e.CharacterModel.ObjectID)
            {
                return;
            }

            // The position is set before the object is reactivated so it appears at the resurrect
            // point rather than where it died.
            this.WarpPosition(e.ResurrectPosition);
            this.gameObject.SetActive(true);

            // The forced HOLDING state and cleared target make the next thinking loop start clean;
            // HOLDING with no target moves on to TARGET_SELECTING.
            this.CharacterModel.ForcedChangeState(CharacterState.HOLDING);
            this.CharacterModel.UnbindTargetActorModel();

            // Re-registers this controller with the character manager so targeting can find it
            // again.
            this.CharacterManager.ResurrectCharacterController(this.CharacterModel.ObjectID, this);
            
            // Health restored is a fraction of max health, for example 1000 × 0.3 adds 300 HP.
            var recoverHp = this.CharacterModel.MaxHealthPoint * e.RecoverScale;
            this.CharacterModel.AddHp(recoverHp);
            
            this.StartThinking();

            // Raised last, after position, state, registration, health and thinking are all
            // restored.
            ObjectEventManager.RaiseEvent(new CharacterResurrectedObjectEvent(
                this.CharacterModel,
                this.CachedTransform,
                this.TopTransform,
                this.BodyTransform
            ));
        }

        private void _OnTeamDefeated(Telreto.ProjectD.Content.Events.TeamDefeatedObjectEvent teamDefeatEvent)
        {
            // Dead characters ignore team defeat so they do not switch to WINNING.
            if(!CharacterModel.IsAlive)
            {
                return;
            }
            
            if (teamDefeatEvent.TeamModel.IsEnemyTeamID(this.CharacterModel.TeamID))
            {
                // Every living member of the winning team calls SetLineupXCoord before entering
                // WINNING, which uses LineUpXCoord in _MoveLineUp.
                this.TeamModel.SetLineupXCoord();
                this.CharacterModel.ChangeState(CharacterState.WINNING);
                this.CharacterView.SetFootingAble(false);

                if (this.TeamModel.IsHumanTeam)
                {
                    // Only human-team winners have their charge gauge emptied.
                    this.CharacterModel.SetChargeGaugeEmpty();
                }
            }
        }

        private void _ReTargettingSkillTarget(CharacterTargetBoundObjectEvent boundEvent)
        {
            if(this._defaultAttack == null)
            {
                return;
            }

            this._defaultAttack.TryGetSuitableTargets(WorldStageControllable, this.CharacterModel, out var targetCtrls);

            if(targetCtrls.Count == 0)
            {
                return;
            }
        }

        private void _OnActorWounded(ActorWoundedObjectEvent actorEvent)
        {
            // The hit reaction is skipped while the model is protective; the other damage handling
            // still runs.
            if (!CharacterModel.IsProtetive)
            {
                this.CharacterView.Hit(actorEvent.AttackVector);
            }

            // Only non-human characters hit by skill damage have their default skill update
            // blocked, for 30 units of the model's tick count.
            if (actorEvent.DamageType == DamageType.SkillDamage && !this.TeamModel.IsHumanTeam)
            {
                this.CharacterModel.BlockDefaultSkillUpdateTick(30);
            }
        }

        private void _OnCharacterKnockBack(CharacterKnockBackObjectEvent ev)
        {
            // Knockback-immune characters ignore the event entirely, so their state is not changed
            // to STOP.
            if (ImmuneHelper.IsIgnoreKnockback(this.CharacterModel.ImmuneType))
            {
                return;
            }

            var originPosition = this.CharacterModel.CurrentPosition;
            // The push runs from the knockback source through the character: a source at (0,0,0),
            // the character at (3,4,0) and range 2 give (0.6,0.8,0) × 2 = (1.2,1.6,0), so the
            // target is (4.2,5.6,0). A zero-length offset normalizes to zero in Unity and yields
            // no push.
            var distVector = originPosition - ev.KnockbackFrom;
            distVector.Normalize();
            distVector *= ev.KnockbackRange;
            this.StartCoroutine(this._KnockBackMoveRoutine(originPosition + distVector));
        }

        /// <summary>
        /// Moves the character along an eased path over duration seconds using TimeManager's frame
        /// delta; the mover is stopped first so it cannot fight the warps.
        /// </summary>
        public IEnumerator EscapeMoveRoutine(Vector3 targetPos, EasingType easingType, float duration)
        {
            this._mover.StopMoving();

            var startPos = this.CharacterModel.CurrentPosition;
            var moveDeltaPos = targetPos - this.CharacterModel.CurrentPosition;
            var easingFunc = EasingHelper.GetEasingFunction(easingType);

            var remainTime = duration;

            // A duration of 0 or less skips the loop, so the character does not move at all.
            while (remainTime > 0f)
            {
                var deltaTime = BehaviourSingleton<TimeManager>.Instance.GetFrameTimeDelta();
                // Normalized time is taken before remainTime shrinks, so the first frame samples
                // the easing at 0 and the last eased frame stays short of 1.
                var normalTime = (duration - remainTime) / duration;
                var easingValue = easingFunc(0f, 1f, normalTime);

                // When the remaining time fits within this frame's delta, the position snaps
                // exactly to the target so rounding never leaves it short.
                if (remainTime > deltaTime)
                {
                    this.WarpPosition(startPos + (moveDeltaPos * easingValue));
                    remainTime -= deltaTime;
                }
                else
                {
                    this.WarpPosition(startPos + moveDeltaPos);
                    remainTime = 0f;
                }

                yield return null;
            }
        }

        private IEnumerator _KnockBackMoveRoutine(Vector3 targetPos)
        {
            var mapMgr = this.WorldStageControllable.MapManager;
            // The occupied cell is released before the push because the character leaves it
            // without going through the mover.
            mapMgr.ReleaseOccupied(this.CharacterModel.ObjectID);
            
            // STOP keeps other state coroutines from acting during the push.
            this.CharacterModel.ChangeState(CharacterState.STOP);

            var startPos = this.CharacterModel.CurrentPosition;
            var moveDeltaPos = targetPos - this.CharacterModel.CurrentPosition;
            var easingFunc = EasingHelper.GetEasingFunction(EasingType.ExpoEaseOut);

            // Fixed 0.25 s in 0.03 s steps: eight eased steps bring remainTime to about 0.01, and
            // the ninth snaps to the target, so the push takes about 0.27 s.
            var duration = 0.25f;
            var remainTime = duration;
            while (remainTime > 0f)
            {
                var deltaTime = 0.03f;
                var normalTime = (duration - remainTime) / duration;
                var easingValue = easingFunc(0f, 1f, normalTime);

                if (remainTime > deltaTime)
                {
                    this.WarpPosition(startPos + (moveDeltaPos * easingValue));
                    remainTime -= deltaTime;
                }
                else
                {
                    this.WarpPosition(startPos + moveDeltaPos);
                    remainTime = 0f;
                }

                yield return BehaviourSingleton<TimeManager>.Instance.WaitForTimeSpan(deltaTime);
            }

            // Afterwards the character resumes approaching, and the mover is reset so its internal
            // position matches the warped one.
            this.CharacterModel.ChangeState(CharacterState.APPROACHING);
            this.Mover.ResetPosition();
            yield return null;
        }

        private void _OnCharacterConditionChanged(ActorConditionObjectEvent charConditionEvent)
        {
            if (charConditionEvent.ConditionStateType == Telreto.ProjectD.Content.Types.ConditionStateType.ADDED)
            {
                // Movement pauses only if the added condition left the model movement-banned.
                if (this.CharacterModel.IsMovingBan())
                {
                    this._mover.PauseMoving();
                }
            }
            else if (charConditionEvent.ConditionStateType == Telreto.ProjectD.Content.Types.ConditionStateType.REMOVED)
            {
                var hasBanType = charConditionEvent.ConditionModel.HasConditionBanType(Telreto.ProjectD.Content.Types.ConditionBanType.MOVING_BAN);

                // Movement resumes only when the removed condition carried MOVING_BAN and no other
                // ban remains; with two stuns, removing one keeps the character paused.
                if (hasBanType && !this.CharacterModel.IsMovingBan())
                {
                    this._mover.ResumeMoving();
                }
            }
        }

        private void _MakeEffectById(string effectId, Vector3 pivot)
        {
            // Builds an unbound effect at the character's current position, facing its front
            // direction and scaled by body scale, then hands it to the effect manager to spawn.
            var eff = new EffectModel();
            eff.MakeObjectID(effectId);
            eff.InitFrontDirection(this.CharacterModel.FrontDirection);
            eff.SetCurrentPosition(this.CharacterModel.CurrentPosition);
            eff.SetDeltaPositionScale(this.CharacterModel.BodyScale);
            this.WorldStageControllable.EffectManager.AsyncAddEffect(eff);
        }

        public void BindCharacterModel(CharacterModel charModel)
        {
            // The typed reference is stored before the base bind so CharacterModel is already
            // valid for anything the base class triggers.
            this._charModel = charModel;
            this.BindActorModel(charModel);
        }

        public CharacterModel CharacterModel
        {
            get
            {
                return this._charModel;
            }
        }

        public InGameCharDamageController DamageController
        {
            get
            {
                // Unity's overloaded equality treats a destroyed component as null, so a destroyed
                // cached component is fetched again.
                if(this._cachedDamageController == null)
                {
                    this._cachedDamageController = this.GetComponent<InGameCharDamageController>();
                }

                return this._cachedDamageController;
            }
        }

        public InGameCharConditionController ConditionController
        {
            get
            {
                if(this._cachedConditionController == null)
                {
                    this._cachedConditionController = this.GetComponent<InGameCharConditionController>();
                }

                return this._cachedConditionController;
            }
        }

        public void BindCharacterView(CharacterView charView)
        {
            this.CharacterView = charView;
            this.BindActorView(charView);
        }

        public CharacterView CharacterView { get; private set; }

        protected override void _OnBindWorldStageControllable(Interfaces.IWorldStageControllable worldStageControllable)
        {
            // Registers the stage's CharacterManager as this actor's manager when the stage is
            // bound.
            this.BindActorManager(worldStageControllable.CharacterManager);
        }

        private void _BindMoverEvents()
        {
            this._mover.OnStarted += this._OnMoverStarted;
            this._mover.OnStopped += this._OnMoverStopped;
        }

        private void _UnbindMoverEvents()
        {
            this._mover.OnStopped -= this._OnMoverStopped;
            this._mover.OnStarted -= this._OnMoverStarted;
        }

        private void _OnMoverStarted()
        {
            // Faces the mover's destination before the model and view enter their moving state.
            this.CharacterModel.ChangeFrontDirectionForTargetPosition(this._mover.TargetPosition);
            this.CharacterModel.StartMoving();
            this.CharacterView.StartMoving();
        }

        private void _OnMoverStopped()
        {
            this.CharacterModel.StopMoving();
            this.CharacterView.StopMoving();
        }

        public void WarpPosition(Vector3 targetPos)
        {
            // Model and transform are updated together so logic and rendering agree; this bypasses
            // the mover, so callers that move a character this way reset or re-init the mover
            // afterwards.
            this.CharacterModel.SetCurrentPosition(targetPos);
            this.CachedTransform.localPosition = targetPos;
        }

        /// <summary>
        /// Returns false while movement-banned. Otherwise the target coord is stored on the model
        /// before the hex mover is asked to start, so it stays updated even if TryStartMoving
        /// refuses.
        /// </summary>
        private bool _TryMove(HexCoord2 targetCoord)
        {
            if (this.CharacterModel.IsMovingBan())
            {
                return false;
            }
            this.CharacterModel.SetTargetCoord(targetCoord);
            if (this._hexMover.TryStartMoving(this.CharacterModel.TargetCoord, EasingType.Linear) == false)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same as the overload above, but passes an explicit speed to the hex mover, which
        /// _MoveLineUp uses.
        /// </summary>
        private bool _TryMove(HexCoord2 targetCoord, float speed)
        {
            if(this.CharacterModel.IsMovingBan())
            {
                return false;
            }
            this.CharacterModel.SetTargetCoord(targetCoord);
            if(this._hexMover.TryStartMoving(this.CharacterModel.TargetCoord, speed, EasingType.Linear) == false)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Has no effect when the mover is idle or is not a HexMover.
        /// </summary>
        private void _Stop()
        {
            if(this._mover.IsMoving == false)
            {
                return;
            }

            if((this._mover is HexMover) == false)
            {
                return;
            }

            // Rather than halting mid-step, it re-routes the move to the coordinate from
            // EstimateCoord; it stops outright only if that move cannot start.
            var estimateCoord = (this._mover as HexMover).EstimateCoord();
            if((this._mover as HexMover).TryStartMoving(estimateCoord) == false)
            {
                this._mover.StopMoving();
            }
        }

        private bool _IsMoving
        {
            get
            {
                return this._mover.IsMoving;
            }
        }

        #region ActorController

        protected override void _OnUpdate()
        {
            // Model time advances with scaled delta, while the immune color animation uses
            // unscaled delta, so it keeps running when Time.timeScale changes.
            this.CharacterModel.UpdateTimePerFrame(Time.deltaTime);
            this._UpdateImmuneTime(Time.unscaledDeltaTime);

            // Fires once, on the first frame any camera renders the body renderer; _isFirstBeShown
            // then suppresses it for the rest of this instance's life.
            if (!this._isFirstBeShown && this.CharacterView.BodyRenderer.isVisible)
            {
                this._isFirstBeShown = true;
                ObjectEventManager.RaiseEvent(new CharacterFirstBeShownObjectEvent(this.CharacterModel.ObjectID, this.CharacterModel.TeamModel.TeamID));
            } 
        }

        protected YieldInstruction _WaitForThinking()
        {
            // The default wait length comes from the model's thinking span.
            var timeSpan = this.CharacterModel.ThinkingTimeSpan;
            return this._WaitForThinking(timeSpan);
        }

        protected YieldInstruction _WaitForThinking(float timeSpan)
        {
            // Reports the real time since the last tick, not the requested span: a last tick at
            // 10.00 and now 10.35 gives 0.35 even if 0.3 was requested.
            this.CharacterModel.UpdateTimeForAI(Time.timeSinceLevelLoad - this._prevThinkingTime);
            this._prevThinkingTime = Time.timeSinceLevelLoad;

            return BehaviourSingleton<TimeManager>.Instance.WaitForTimeSpan(timeSpan);
        }

        protected YieldInstruction _WaitForThinking(float timeSpan, out float realInterval)
        {
            this.CharacterModel.UpdateTimeForAI(Time.timeSinceLevelLoad - this._prevThinkingTime);
            // The interval is computed before the timestamp is overwritten; otherwise it would
            // always be 0.
            realInterval = Time.timeSinceLevelLoad - this._prevThinkingTime;
            this._prevThinkingTime = Time.timeSinceLevelLoad;

            return BehaviourSingleton<TimeManager>.Instance.WaitForTimeSpan(timeSpan);
        }

        //* STATE Common
        protected override IEnumerator _OnStateResting()
        {
            // Resting stops movement, drops the target, and re-warps the transform onto the model
            // position each tick so the two cannot drift apart.
            this._Stop();
            this.CharacterModel.UnbindTargetActorModel();
            while (this._TryUpdateThinking(ActorState.RESTING))
            {
                this.WarpPosition(this.CharacterModel.CurrentPosition);
                yield return this._WaitForThinking();
            }
        }

        #endregion

        #region CharacterState

        protected IEnumerator _OnStateMoving()
        {
            // Action skills are allowed again on entering MOVING, and any previous target is
            // cleared before searching.
            this.CharacterModel.SetActionSkillEnable(true);
            this.CharacterModel.UnbindTargetActorModel();
            if(this.TeamModel.HasEnemyTeam == false)
            {
                // With no enemy team there is nowhere to go, so the character rests immediately.
                this.CharacterModel.ChangeState(ActorState.RESTING);
                yield break;
            }
            //* X-Coord에 RelativePosition을 적용.
            var enemyTeamBasePos = this.TeamModel.FirstEnemyTeamModel.BasePosition;
            // The destination is the first enemy team's base plus this character's relative
            // formation offset.
            var targetPos = enemyTeamBasePos + this.CharacterModel.RelativePosition;
            var targetCoord = new HexCoord2(targetPos);
            
            //* 전면방향 벡터 갱신
            if(this.CharacterModel.CurrentPosition.x < targetPos.x)
            {
                this.CharacterModel.ChangeFrontDirection(Vector3.right);
            }
            else
            {
                this.CharacterModel.ChangeFrontDirection(Vector3.left);
            }
            this.CharacterView.SyncFrontDirection();

            // Each tick checks for a target first, so spotting one stops the march even while the
            // mover is mid-move.
            while (this._TryUpdateThinking(CharacterState.MOVING))
            {
                if (this._TrySelectInteractableTarget(out var targetCharModel))
                {
                    if (this._isFirstTarget)
                    {
                        this._isFirstTarget = false;
                        ObjectEventManager.RaiseEvent(new FirstTargetingObjectEvent(this.CharacterModel));
                    }

                    // The first-target event is raised before the target is bound and the state
                    // changes to APPROACHING.
                    var defaultAttackModel = this.CharacterModel.DefaultAttackModel;
                    this.SetTargetModel(targetCharModel);
                    this.CharacterModel.ChangeState(CharacterState.APPROACHING);
                    break;
                }

                // A move starts only when the mover is idle, so a move already in progress is not
                // restarted every tick.
                if(this._mover.IsMoving == false)
                {
                    this._TryMove(targetCoord);
                }
                // Reaching the destination without meeting a target ends the march in RESTING.
                if(this.CharacterModel.IsCurrentPosition(targetPos))
                {
                    this.CharacterModel.ChangeState(ActorState.RESTING);
                    break;
                }

                yield return this._WaitForThinking();
            }
        }

        protected IEnumerator _OnStateApproaching()
        {
            // Marks that the next skill wait should be started with the ignore flag;
            // _OnStateSkillWaiting clears it.
            this._ignoreDefaultAttackDelay = true;

            if (this._hexMoverController != null)
            {
                // The grid range is reset to the attack range on every entry, because other code
                // may change it between approaches.
                this._hexMoverController.SetGridRange(this.CharacterModel.DefaultAttackRange);
                this._hexMoverController.StartThink();
            }

            if (this.CharacterModel.TryGetAliveTargetCharModel(out var curTargetModel))
            {
                this.CharacterModel.ChangeFrontDirectionForTargetPosition(curTargetModel.CurrentPosition);
                this.CharacterView.SyncFrontDirection();
            }

            while (this._TryUpdateThinking(CharacterState.APPROACHING))
            {
                // Unlike most states, this loop waits before checking, giving the hex controller
                // one thinking span to act first.
                yield return this._WaitForThinking();

                // Exit checks run in order: lost or dead target, then unapproachable target, both
                // to TARGET_SELECTING; then a holding condition to HOLDING; then a finished
                // approach to SKILL_WAITING.
                if(this.CharacterModel.TryGetAliveTargetCharModel(out curTargetModel) == false)
                {
                    this.CharacterModel.ChangeState(CharacterState.TARGET_SELECTING);
                    break;
                }

                if(this._IsApproachableTarget(curTargetModel) == false)
                {
                    this.CharacterModel.ChangeState(CharacterState.TARGET_SELECTING);
                    break;
                }

                if(this.CharacterModel.DetectHolding(curTargetModel))
                {
                    this.CharacterModel.ChangeState(CharacterState.HOLDING);
                    break;
                }

                if(this._isApproachingDone == true)
                {
                    this.CharacterModel.ChangeState(CharacterState.SKILL_WAITING);
                    break;
                }
            }

            // Runs however the loop ends, whether by break or because _TryUpdateThinking returned
            // false, so the controller stops thinking on every exit.
            if (this._hexMoverController != null)
            {
                this._hexMoverController.StopThink();
            }
        }

        private IEnumerator _OnStateTargetSelecting()
        {
            // delay counts down in thinking spans between patrol moves; 0 allows a patrol attempt
            // on the first idle tick.
            this._Stop();
            var defaultAttackModel = this.CharacterModel.DefaultAttackModel;
            var delay = 0f;
            var mapMgr = this.WorldStageControllable.MapManager;
            while (this._TryUpdateThinking(CharacterState.TARGET_SELECTING))
            {
                yield return this._WaitForThinking();
                // An approachable target is checked first every tick and wins over patrolling.
                if (this._TrySelectInteractableTarget(out var targetCharModel))
                {
                    if (this._IsApproachableTarget(targetCharModel))
                    {
                        this.SetTargetModel(targetCharModel);
                        this.CharacterModel.ChangeState(CharacterState.APPROACHING);
                        break;
                    }
                }

                // While a patrol move is still running, the tick is skipped and delay does not
                // count down.
                if (this._hexMover.IsMoving == true)
                {
                    continue;
                }

                // After a patrol starts, delay is 2; with a 0.5 span it goes 1.5, 1.0, 0.5, 0, so
                // the next patrol is tried on the fourth idle tick.
                delay -= this.CharacterModel.ThinkingTimeSpan;
                if (delay > 0f)
                {
                    continue;
                }

                // Finds the nearest living non-teammate by EstimateDistance; the strict comparison
                // means the first of equally distant actors wins.
                CharacterController nearestCtrl = null;
                var dist = int.MaxValue;
                foreach (var ctrl in this.CharacterManager.TotalActorControllers)
                {
                    if (ctrl.ActorModel.IsTeamID(this.CharacterModel.TeamID) == true)
                    {
                        continue;
                    }

                    if (ctrl.ActorModel.IsAlive == false)
                    {
                        continue;
                    }

                    var candidateDist = ctrl.ActorModel.CurrentCoord.EstimateDistance(this.CharacterModel.CurrentCoord);
                    if (candidateDist < dist)
                    {
                        nearestCtrl = ctrl as CharacterController;
                        dist = candidateDist;
                    }
                }

                if (nearestCtrl == null)
                {
                    continue;
                }

                var patrolBaseCoord = nearestCtrl.CharacterModel.CurrentCoord;
                var patrolTargetCoord = patrolBaseCoord;
                // checkRight is true when the nearest enemy lies at a lower X than this character.
                var checkRight = patrolBaseCoord.X < this.CharacterModel.CurrentCoord.X;

                if (mapMgr.TryGetRandomCoord(patrolBaseCoord, checkRight, 1, 6, 45f, weight => (weight == 0), out patrolTargetCoord))
                {
                    // If the random coord is where the character already stands, no move is made
                    // this tick and delay is not reset.
                    if (patrolTargetCoord.Equals(this.CharacterModel.CurrentCoord) == true)
                    {
                        continue;
                    }

                    this.CharacterModel.ChangeFrontDirectionForTargetPosition(patrolTargetCoord.ExtractPosition3());

                    // The destination is reserved on the map only after the move has actually
                    // started.
                    if (this._hexMover.TryStartMoving(patrolTargetCoord) == true)
                    {
                        delay = 2f;
                        mapMgr.SetReserve(this.CharacterModel.ObjectID, patrolTargetCoord);
                    }
                }
                
                // Whatever happened above, the final facing sent to the view points at the nearest
                // enemy, so a patrolling character keeps facing it.
                this.CharacterModel.ChangeFrontDirectionForTargetPosition(patrolBaseCoord.ExtractPosition3());
                this.CharacterView.SyncFrontDirection();
            }
        }

        protected IEnumerator _OnStateHolding()
        {
            // Holding checks on each pass, starting before the first wait: a lost target leads to
            // TARGET_SELECTING, a broken hold back to APPROACHING, and a castable target while
            // stationary to SKILL_WAITING.
            this._Stop();
            while (this._TryUpdateThinking(CharacterState.HOLDING))
            {
                if (this.CharacterModel.TryGetAliveTargetCharModel(out var targetCharModel) == false)
                {
                    this.CharacterModel.ChangeState(CharacterState.TARGET_SELECTING);
                    break;
                }

                if (this.CharacterModel.DetectHolding(targetCharModel) == false)
                {
                    this.CharacterModel.ChangeState(CharacterState.APPROACHING);
                    break;
                }

                // Requiring the mover to be idle keeps a skill from starting while _Stop is still
                // finishing a step.
                if(this._IsMoving == false && this.CharacterModel.HasCastableTarget())
                {
                    this.CharacterModel.ChangeState(CharacterState.SKILL_WAITING);
                    break;
                }

                yield return this._WaitForThinking();
            }
        }

        protected IEnumerator _OnStateSkillWaiting()
        {
            // SetWaitDelay starts the attack wait timer; the ignore flag set by APPROACHING is
            // passed once and then cleared.
            var waitAttackModel = this.CharacterModel.DefaultAttackModel;
            waitAttackModel.SetWaitDelay(this.CharacterModel, this._ignoreDefaultAttackDelay);
            this._ignoreDefaultAttackDelay = false;
            while (this._TryUpdateThinking(CharacterState.SKILL_WAITING))
            {
                // A skill ban suspends every other check, including target loss, until the ban
                // ends.
                if(this.CharacterModel.IsBanActivatedSkill())
                {
                    yield return this._WaitForThinking();
                    continue;
                }

                if (this.CharacterModel.TryGetAliveTargetCharModel(out var targetCharModel) == false)
                {
                    this.CharacterModel.ChangeState(CharacterState.TARGET_SELECTING);
                    break;
                }

                // A target that cannot currently be attacked is unbound, and the loop keeps
                // waiting in SKILL_WAITING.
                if (targetCharModel.IsUnderAttackedBan())
                {
                    this.CharacterModel.UnbindTargetActorModel();
                    yield return this._WaitForThinking();
                    continue;
                }

                // If the hex controller reports the current cell invalid, the character goes back
                // to APPROACHING to reposition.
                if (this._currentPositionValid == false)
                {
                    this.CharacterModel.ChangeState(CharacterState.APPROACHING);
                    break;
                }

                if (waitAttackModel.IsWaitDone)
                {
                    // Faces the target at the moment the wait ends so the attack plays in the
                    // right direction.
                    this.CharacterModel.ChangeFrontDirectionForTargetPosition(targetCharModel.CurrentPosition);
                    this.CharacterModel.ChangeState(CharacterState.PLAYING);
                    break;
                }

                yield return this._WaitForThinking();
            }
        }

        protected IEnumerator _OnStatePlaying()
        {
            // A target lost between SKILL_WAITING and PLAYING sends the character straight back to
            // selecting.
            if (!this.CharacterModel.TryGetAliveTargetCharModel(out var targetCharModel))
            {
                this.CharacterModel.ChangeState(CharacterState.TARGET_SELECTING);
                yield break;
            }

            this.CharacterModel.ChangeFrontDirectionForTargetPosition(targetCharModel.CurrentPosition);
            this.CharacterView.SyncFrontDirection();

            var playingAttackModel = this.CharacterModel.DefaultAttackModel;
            // Starting the skill, firing its triggers, binding the effect manager and the Spine
            // callback all happen before Activate, so the first animation events are not missed.
            playingAttackModel.PlaySkill(this.WorldStageControllable, this.CharacterModel, this.CharacterView);
            this.CharacterModel.RaiseUseAllSkillTrigger();
            this.CharacterView.BindEffectManager(this.EffectManager);
            this.CharacterView.BindSpineEventRaised((spineEvent) => 
            {
                this._OnStatePlayingSpineEventRaised(spineEvent, playingAttackModel, targetCharModel);
            });
            
            playingAttackModel.Activate();

            while (this._TryUpdateThinking(CharacterState.PLAYING))
            {
                // Damage can be applied from the model's own timing through PollInteractionTime,
                // with no Spine event; the spine argument is then null.
                var isTimeToInteract = playingAttackModel.PollInteractionTime();
                if (isTimeToInteract)
                {
                    this._OnStatePlayingSpineEventInteracting(null, playingAttackModel, targetCharModel);
                }

                if (playingAttackModel.IsPlaying() == false)
                {
                    break;
                }

                // Polls every 0.05 s instead of the thinking span so the interaction time is not
                // overshot by much.
                yield return this._WaitForThinking(0.05f);
            }

            playingAttackModel.Deactivate();

            var resetToDefaultSkill = true;
            // If something else changed the state during the skill, the skill is not reset to
            // default and the follow-up transition below is skipped.
            if(this.CharacterModel.IsStateID(CharacterState.PLAYING) == false)
            {
                resetToDefaultSkill = false;
            }

            if(resetToDefaultSkill)
            {
                this.CharacterModel.ResetToDefaultSkill();
            }

            this.CharacterView.UnbindSpineEventRaised();

            if (!this.CharacterModel.IsStateID(CharacterState.PLAYING))
            {
                yield break;
            }

            // Follow-ups: target alive and castable leads to SKILL_WAITING, alive but out of reach
            // to APPROACHING, dead to MOVING; if this character died, no transition is made here.
            if (this.CharacterModel.IsAlive)
            {
                if(targetCharModel.IsAlive)
                {
                    if(this.CharacterModel.HasCastableTarget())
                    {
                        this.CharacterModel.ChangeState(CharacterState.SKILL_WAITING);
                    }
                    else
                    {
                        this.CharacterModel.ChangeState(CharacterState.APPROACHING);
                    }
                }
                else
                {
                    this.CharacterModel.ChangeState(CharacterState.MOVING);
                }                
            }
        }

        private void _MoveLineUp(out HexCoord2 outLineUpCoord)
        {
            var lineUpXCoord = this.TeamModel.LineUpXCoord;
            // The line-up coord is derived from the team's shared line-up X, which _OnTeamDefeated
            // sets before WINNING starts.
            outLineUpCoord = this.CharacterModel.GetLineUpCoord(lineUpXCoord);

            if (this.CharacterModel.CurrentCoord.X < outLineUpCoord.X)
            {
                this.CharacterModel.ChangeFrontDirection(Vector3.right);    
            }
            else
            {
                this.CharacterModel.ChangeFrontDirection(Vector3.left);
            }

            this.CharacterView.SyncFrontDirection();

            // The out coord is returned even if the move is refused, and _OnStateWinning uses it
            // for its arrival check.
            this._TryMove(outLineUpCoord, this.CharacterModel.MoveSpeed);
        }

        /// <summary>
        /// LINE_UP only ticks and waits; other code moves the character out of this state.
        /// </summary>
        private IEnumerator _OnStateLineUp()
        {
            while (this._TryUpdateThinking(CharacterState.LINE_UP))
            {
                yield return this._WaitForThinking();
            }
        }

        private void _OnStatePlayingSpineEventRaised(Spine.Event spineEvent, DefaultAttackModel defaultAttackModel, CharacterModel targetCharModel)
        {
            switch (spineEvent.Data.Name)
            {
                // Only "skill_effect_show" is acted on; every other Spine event name is ignored.
                case "skill_effect_show":
                    this._OnStatePlayingSpineEventSkillEffectMaking(spineEvent, defaultAttackModel, targetCharModel);
                    break;
                default:
                    break;
            }
        }

        protected void _OnStatePlayingSpineEventInteracting(Spine.Event spineEvent, DefaultAttackModel defaultAttackModel, CharacterModel targetCharModel)
        {
            // Dead targets are skipped, so an interaction timed after the target died does
            // nothing.
            if (!targetCharModel.IsAlive)
            {
                return;
            }
            
            defaultAttackModel.Interact(WorldStageControllable, this.CharacterModel, targetCharModel);
            
            //* 생존 확인을 위해 Refresh 호출.
            CharacterModel.Refresh();
        }

        private void _OnStatePlayingSpineEventSkillEffectMaking(Spine.Event spineEvent, DefaultAttackModel defaultAttackModel, CharacterModel targetCharModel)
        {
            // The event's string payload must be an integer; int.Parse throws FormatException
            // otherwise. The parsed count selects which effect ID the attack model returns.
            var spineEventCount = int.Parse(spineEvent.String);
            var effectId = string.Empty;

            if (defaultAttackModel.TryGetPlaySpineEventEffectId(spineEventCount, out effectId) == true)
            {
                this._MakeEffectById(effectId, Vector3.zero);
            }
        }

        protected IEnumerator _OnStateDying()
        {
            var mapMgr = this.WorldStageControllable.MapManager;
            // The cell is released at once so others can move in while the death animation plays.
            mapMgr.ReleaseOccupied(this.CharacterModel.ObjectID);
            if (this.IsMoving)
            {
                this._Stop();
            }

            this.CharacterView.Die();
            this.CharacterView.HideOutLine();
            this.CharacterView.HideHighLight();

            while (this._TryUpdateThinking(CharacterState.DYING))
            {
                // Removal is reserved only when the model reports void time; until then the dying
                // body stays in the scene.
                if (this.CharacterModel.IsVoidTime)
                {

                    this._ReserveToRemoveThis();
                    yield break;
                }

                yield return this._WaitForThinking();
            }
        }

        /// <summary>
        /// Virtual so subclasses can change STOP; the base version halts movement and idles.
        /// </summary>
        protected virtual IEnumerator _OnStateStop()
        {
            this._Stop();
            while (this._TryUpdateThinking(CharacterState.STOP))
            {
                yield return this._WaitForThinking();
            }
        }

        protected IEnumerator _OnStateWinning()
        {
            // Only human teams walk to a line-up position before celebrating; other teams go
            // straight to the win loop.
            var executeLineup = this.TeamModel.IsHumanTeam;
            if (executeLineup)
            {
                HexCoord2 lineUpCoord;
                this._MoveLineUp(out lineUpCoord);
                while (this._TryUpdateThinking(CharacterState.WINNING))
                {
                    // On reaching the line-up cell the character stops and faces right; that loop
                    // breaks while the state is still WINNING, so the loop below continues it.
                    if (this.CharacterModel.IsCurrentCoord(lineUpCoord))
                    {
                        this._Stop();
                        this.CharacterModel.ChangeFrontDirection(Vector3.right);
                        this.CharacterView.SyncFrontDirection();
                        break;
                    }

                    yield return this._WaitForThinking();
                }
            }

            if (this.IsMoving)
            {
                this._Stop();
            }

            while (this._TryUpdateThinking(CharacterState.WINNING))
            {
                yield return this._WaitForThinking();
                // Win is called again after every wait for as long as the state stays WINNING.
                this.CharacterView.Win();
            }
        }

        protected IEnumerator _OnStateActionPlaying()
        {
            // The running skill is the first one playing or preparing; with none, skills are
            // re-enabled and the coroutine ends without leaving ACTION_PLAYING.
            var curActionSkill = this.CharacterModel.ActionSkillModels.Find(skill => skill.IsPlaying || skill.IsPreparing);
            if (curActionSkill == null)
            {
                this.CharacterModel.SetActionSkillEnable(true);
                yield break;
            }

            while (curActionSkill.IsPlaying || curActionSkill.IsPreparing)
            {
                this._TryUpdateThinking(CharacterState.ACTION_PLAYING);

                // If something changed the state during the skill, that new state becomes the one
                // to return to, unless a LINE_UP state is being kept.
                if (this.CharacterModel.IsStateID(CharacterState.ACTION_PLAYING) == false
                    && this._prevCharacterState != CharacterState.LINE_UP)
                {
                    this._prevCharacterState = this.CharacterModel.StateID;
                }
                yield return this._WaitForThinking();
            }

            // The skill may have moved the character, so the mover is re-initialized at the
            // model's position.
            this._mover.InitPosition(this.ActorModel.CurrentPosition);

            if (this._prevCharacterState == CharacterState.LINE_UP)
            {
                // Returning from LINE_UP goes to MOVING only when no other character teammate is
                // still in LINE_UP; for example, if teammate A is still lining up, this character
                // re-enters LINE_UP.
                var isLineUpComplete = true;
                var teamModels = this.TeamModel.GetMemberActorList();
                
                foreach (var member in teamModels)
                {
                    if(member == this.CharacterModel)
                    {
                        continue;
                    }

                    if (member is CharacterModel && member.IsStateID(CharacterState.LINE_UP))
                    {
                        isLineUpComplete = false;
                        break;
                    }
                }
                if(isLineUpComplete)
                {
                    this.CharacterModel.ChangeState(CharacterState.MOVING);
                }
                else
                {
                    this.CharacterModel.ChangeState(this._prevCharacterState);
                }
            }
            else if(this._prevCharacterState == CharacterState.ACTION_PLAYING)
            {
                this.CharacterModel.ChangeState(CharacterState.MOVING);
            }
            else
            {
                this.CharacterModel.ChangeState(this._prevCharacterState);
            }

            this.CharacterModel.SetActionSkillEnable(true);
        }
        #endregion

        protected bool _IsApproachableTarget(CharacterModel targetCharModel)
        {
            // Checks, in order, that the target exists, is alive, is targetable by this character,
            // and can be reached on the map within the default attack range; the first failure
            // returns false.
            if (targetCharModel == null)
            {
                return false;
            }

            if (!targetCharModel.IsAlive)
            {
                return false;
            }

            var targetingManager = this.WorldStageControllable.CharacterTargetingManager;
            if (!targetingManager.IsTargetableObject(this.CharacterModel, targetCharModel.ObjectID))
            {
                return false;
            }

            if(!this.WorldStageControllable.MapManager.IsApproachableCoord(
                this.CharacterModel.ObjectID, 
                this.CharacterModel.CurrentCoord, 
                targetCharModel.CurrentCoord,
                2,
                this.CharacterModel.DefaultAttackRange))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The targeting manager makes the choice; this only passes this character's model.
        /// </summary>
        protected bool _TrySelectInteractableTarget(out CharacterModel targetCharModel)
        {
            var targetingManager = this.WorldStageControllable.CharacterTargetingManager;
            return targetingManager.TrySelectInteractableTarget(this.CharacterModel, out targetCharModel);
        }

        public void BindHexMoverController(HexMoverController hexMoverController)
        {
            // Replaces any serialized controller; null is allowed and switches the approach logic
            // to its fallbacks.
            this._hexMoverController = hexMoverController;
        }

        private HexMover _hexMover
        {
            get
            {
                // Null when the mover is not a HexMover.
                return this._mover as HexMover;
            }
        }

        public HexMoverController HexMoverController
        {
            get
            {
                return this._hexMoverController;
            }
        }

        private bool _isApproachingDone
        {
            get
            {
                // Without a hex controller, approaching counts as done as soon as it is checked.
                if(this._hexMoverController == null)
                {
                    return true;
                }

                return this._hexMoverController.IsApproachingDone;
            }
        }

        private bool _currentPositionValid
        {
            get
            {
                // Without a hex controller every position counts as valid, so SKILL_WAITING never
                // sends the character back to APPROACHING for that reason.
                if(this._hexMoverController == null)
                {
                    return true;
                }

                return this._hexMoverController.IsValidPosition;
            }
        }

        public void SetTargetModel(ActorModel targetActorModel)
        {
            var charManager = this.CharacterManager;
            var srcObjectID = this.CharacterModel.TargetObjectID;
            var destObjectID = targetActorModel.ObjectID;

            CharacterController destCharCtrl;
            // Targets without a controller in the character manager are ignored, leaving the
            // model's previous target in place.
            if(!charManager.TryGetCtrl(destObjectID, out destCharCtrl))
            {
                return;
            }

            this.CharacterModel.BindTargetActorModel(targetActorModel);

            // The hex controller is re-pointed only when the target actually changes, comparing
            // the previous TargetObjectID with the new one.
            if (this._hexMoverController != null && srcObjectID.Equals(destObjectID) == false)
            {
                this._hexMoverController.SetTargetMover(destCharCtrl.Mover as HexMover);
            }
        }

        /// <summary>
        /// False until _OnUpdate first sees the body rendered.
        /// </summary>
        private bool _isFirstBeShown;
        private string _waveRunningEffectObjID = string.Empty;

        private void _UpdateImmuneTime(float timeDelta)
        {
            // While the model asks for the immune color, the view is shown and its color advanced
            // by the unscaled frame delta; otherwise it is hidden.
            if (this.CharacterModel.IsShowImmueColor)
            {
                this.CharacterView.ShowImmune();
                this.CharacterView.UpdateImmuneColor(this.CharacterModel.ImmuneType, timeDelta);
            }
            else
            {
                this.CharacterView.HideImmune();
            }
        }

        public void SetTemporaryImmueType(ImmuneType immuneType)
        {
            // The gradient is rebuilt after each immune type change so the displayed color matches
            // the new type.
            this.CharacterModel.SetTemporaryImmuneProto(immuneType);
            this.CharacterView.PrepareImmuneGradient();
        }

        public void ResetImmuneType()
        {
            this.CharacterModel.ResetImmuneProto();
            this.CharacterView.PrepareImmuneGradient();
        }
    }
}
