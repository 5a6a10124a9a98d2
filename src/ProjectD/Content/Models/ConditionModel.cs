/*
 * Tracks one status condition: its timer, its expiry and removal flags, and the events it raises
 * through a handler. UpdateTime advances it by a time step. Each step fires the per-second
 * trigger, counts the remaining time down, flags expiry and raises the expired trigger, then
 * refreshes the bound UI views. The public Raise methods are called by other code, and each
 * reaches the handler only when the proto's affect trigger matches. IDs, effects, animation names
 * and the icon path are read straight from the ConditionProto.
 */
namespace Telreto.ProjectD.Content.Models
{
    using Telreto.ObjectMapper;
    using UnityEngine;
    using ContN = Telreto.ProjectD.Content;
    using Telreto.ProjectD.Framework.Models;
    using Telreto.UI;
    using Telreto.ProjectD.Content.Managers;
    using Telreto.ProjectD.Content.Protos;
    using Telreto.ProjectD.Content.Types;
    using Telreto.ProjectD.Content.Interfaces;
    using Telreto.ProjectD.Framework.Types;
    using Telreto.ProjectD.Framework.Tables;
    using Telreto.ProjectD.Framework.Configs;
    using ModelManager = Telreto.ProjectD.Content.Managers.ModelManager;

    public class ConditionModel : Document
    {
        #region Constants

        /// <summary>
        /// Seconds of remaining time at which the icon starts blinking.
        /// </summary>
        const float BLINK_DURAION = 1f;
        
        #endregion //Constants

        #region Fields

        private ContN.Protos.ConditionProto _conditionProto = null;
        private SkillType _skillType = SkillType.DEFAULT;

        /// <summary>
        /// Remaining time before the latest UpdateTime step; compared with _remainingTime to find
        /// the step that crosses BLINK_DURAION.
        /// </summary>
        private float _befRemainingTime = 0f;
        private float _remainingTime = 0f;
        /// <summary>
        /// Accumulates elapsed time toward the next per-second trigger; only its fractional part is
        /// carried over.
        /// </summary>
        private float _perSecondTriggerTime = 0f;
        private bool _isExpired = false;

        private float _duration = 0f;
        private ActorModel _sourceActorModel = null;
        private bool _isRemoveReserved = false;

        private float _affectRelativeValue = 0f;
        /// <summary>
        /// When false, the timer never counts down, so the condition never expires through
        /// UpdateTime.
        /// </summary>
        private bool _isTimeLimited = true;

        private IConditionTriggerEventHandler _eventHandler = null;

        #endregion //Fields

        /// <summary>
        /// Remaining time and previous remaining time both start at the full duration, and the
        /// per-second accumulator starts at zero.
        /// </summary>
        public ConditionModel(ConditionProto conditionProto, 
                              float duration,
                              float affectRelValue,
                              bool isTimeLimited,
                              ActorModel sourceActorModel,
                              IConditionTriggerEventHandler handler)
        {
            _conditionProto = conditionProto;
            _duration = duration;
            _sourceActorModel = sourceActorModel;
            _remainingTime = duration;
            _befRemainingTime = duration;
            _perSecondTriggerTime = 0f;
            _isExpired = false;
            _isRemoveReserved = false;
            _eventHandler = handler;
            _affectRelativeValue = affectRelValue;
            _isTimeLimited = isTimeLimited;
        }

        public void SetSkillType(SkillType skillType)
        {
            _skillType = skillType;
        }

        #region Methods

        /// <summary>
        /// Does nothing once the condition is reserved for removal or has expired, so neither the
        /// per-second nor the expired trigger fires after that.
        /// </summary>
        public void UpdateTime(float timeDelta)
        {
            if ( _isRemoveReserved == true )
                return;
            if ( _isExpired == true )
                return;

            _perSecondTriggerTime += timeDelta;
            // The test is strictly greater, so reaching exactly one second waits for the next
            // step. Only the integer part is removed and at most one trigger fires per call: from
            // 0.9, a step of 0.3 gives 1.2, fires once and leaves 0.2; a single step of 2.5 from
            // zero also fires once and leaves 0.5.
            if ( _perSecondTriggerTime > 1f )
            {
                _perSecondTriggerTime -= (int)_perSecondTriggerTime;
                RaisePerSecondTrigger();
            }

            if ( _isTimeLimited )
            {
                // Saved before the countdown so the IconWithTime sync can tell whether this step
                // crossed the blink threshold.
                _befRemainingTime = _remainingTime;
                // A step equal to or larger than the remaining time ends the condition: with 0.5
                // remaining, a step of 0.5 sets it to zero, marks it expired and raises the
                // expired trigger in the same call.
                if ( _remainingTime > timeDelta )
                {
                    _remainingTime -= timeDelta;
                }
                else
                {
                    _remainingTime = 0f;
                    _isExpired = true;
                    RaiseExpiredTrigger();
                }

                TrySyncAttrUIViews("IconWithTime");
            }

            // The Remain view is refreshed even for conditions without a time limit.
            TrySyncAttrUIViews("Remain");
        }

        /// <summary>
        /// Only sets a flag: UpdateTime stops, and removing the condition is left to whatever reads
        /// IsRemoveReserved.
        /// </summary>
        public void ReserveRemove()
        {
            _isRemoveReserved = true;
        }

        /// <summary>
        /// Each Raise method does nothing without a handler, and calls it only when the proto has
        /// an affect whose trigger equals the one the method checks.
        /// </summary>
        public void RaiseAddedTrigger()
        {
            if ( _eventHandler == null )
                return;

            if ( _HasCoditionActiveTrigger(ConditionActiveTrigger.ADDED) )
                _eventHandler.OnConditionAdded(ConditionID, this);
        }

        public void RaiseRemovedTrigger()
        {
            if ( _eventHandler == null )
                return;

            if ( _HasCoditionActiveTrigger(ConditionActiveTrigger.ADDED) )
                _eventHandler.OnConditionRemoved(ConditionID, this);
        }

        public void RaiseDamagededTrigger()
        {
            if ( _eventHandler == null )
                return;

            if ( _HasCoditionActiveTrigger(ConditionActiveTrigger.PER_DAMAGED) )
                _eventHandler.OnConditionPerDamaged(ConditionID, this);
        }


        public void RaiseAttackTrigger()
        {
            if ( _eventHandler == null )
                return;

            if ( _HasCoditionActiveTrigger(ConditionActiveTrigger.PER_ATTACK) )
                _eventHandler.OnConditionPerAttack(ConditionID, this);
        }

        public void RaiseKillTrigger()
        {
            if ( _eventHandler == null )
                return;

            if ( _HasCoditionActiveTrigger(ConditionActiveTrigger.PER_KILL) )
                _eventHandler.OnConditionPerKilled(ConditionID, this);
        }

        public void RaiseUseAllSkillTrigger()
        {
            if ( _eventHandler == null )
                return;

            if ( _HasCoditionActiveTrigger(ConditionActiveTrigger.PER_USE_ALL_SKILL) )
                _eventHandler.OnConditionPerUseAllSkill(ConditionID, this);
        }

        private void RaisePerSecondTrigger()
        {
            if ( _eventHandler == null )
                return;

            if ( _HasCoditionActiveTrigger(ConditionActiveTrigger.PER_SECOND) )
                _eventHandler.OnConditionPerSecond(ConditionID, this);
        }

        private void RaiseExpiredTrigger()
        {
            if ( _eventHandler == null )
                return;

            if ( _HasCoditionActiveTrigger(ConditionActiveTrigger.EXPIRED) )
                _eventHandler.OnConditionExpired(ConditionID, this);
        }

        /// <summary>
        /// Matches only when both the affect type and its trigger equal the arguments. A proto
        /// without an affect never matches, as in _HasCoditionActiveTrigger.
        /// </summary>
        public bool HasConditionAffectType(ConditionAffectType conditionType, ConditionActiveTrigger activeTrigger)
        {
            if ( _conditionProto.ConditionAffect == null )
                return false;

            if ( _conditionProto.ConditionAffect.ActiveTrigger == activeTrigger &&
                 _conditionProto.ConditionAffect.Type == conditionType )
                return true;

            return false;
        }

        private bool _HasCoditionActiveTrigger(ConditionActiveTrigger activeTrigger)
        {
            if ( _conditionProto.ConditionAffect == null )
                return false;

            return _conditionProto.ConditionAffect.ActiveTrigger == activeTrigger;
        }

        public bool HasConditionBanType(ConditionBanType conditionBanType)
        {
            // True when any entry in the proto's ban list equals the given type.
            return _conditionProto.ConditionBanTypes.Exists(t => t == conditionBanType);
        }

        public ConditionCategoryRelationType GetRelation(string category)
        {
            return _conditionProto.GetRelationType(category);
        }

        #endregion //Methods

                #region Properties

        public string ConditionID
        {
            get { return _conditionProto.ConditionID; }
        }

        public string OverlapName
        {
            get { return _conditionProto.OverlapName; }
        }

        public int OverlapCount
        {
            get { return _conditionProto.OverlapMaxCount; }
        }

        public string ConditionCategory
        {
            get { return _conditionProto.Category; }
        }
        
        public string ConditionOpeningEffectID
        {
            get { return _conditionProto.OpeningEffectID; }
        }

        public string ConditionLoopingEffectID
        {
            get { return _conditionProto.LoopingEffectID; }
        }

        public Vector3 ConditionEffectDeltaNormalPos
        {
            get { return _conditionProto.EffectDeltaNormalPos; }
        }

        public string AnimationSubName
        {
            get { return _conditionProto.LoopingAniSubName; }
        }

        public string IntroAniSubName
        {
            get { return _conditionProto.IntroAniSubName; }
        }

        public string OutroAniSubName
        {
            get { return _conditionProto.OutroAniSubName; }
        }

        public bool IsExpired
        {
            get { return _isExpired; }
        }

        public float RemainingTime
        {
            get { return _remainingTime; }
        }

        public bool IsRemoveReserved
        {
            get { return _isRemoveReserved; }
        }

        public float ConditionDuration
        {
            get { return _duration; }
        }

        public ActorModel SourceActorModel
        {
            get { return _sourceActorModel; }
        }

        public float AffectRelativeValue
        {
            get { return _affectRelativeValue; }
        }

        public ConditionAffect ConditionAffect
        {
            get { return _conditionProto.ConditionAffect; }
        }

        public string IconFileName
        {
            get
            {
                // The proto stores only a file name; the full path comes from AppConfig.
                return StaticSingleton<AppConfig>.Instance.GetConditionIconPath(_conditionProto.IconFileName);
            }
        }

        #endregion //Properties

        #region Sync UI

        protected override  bool _TrySyncUIView(string attrName, UIView view)
        {
            switch (attrName)
            {
                case "IconWithTime":
                {
                    // A missing or inactive view is reported as handled, so the base class is not
                    // asked to sync it.
                    if (view == null)
                        return true;
                    if (view.isActiveAndEnabled == false)
                        return true;

                    UI2DSprite label;
                    if (_TryGetUIWidget<UI2DSprite>(view, out label))
                    {
                        Sprite sprite;
                        // If the sprite cannot be loaded, the icon keeps its current sprite, and
                        // the blink check still runs.
                        if ( BehaviourSingleton<ResourceManager>.Instance.TryLoadSprite(IconFileName, out sprite) )
                        {
                            label.sprite2D = sprite;
                        }

                        // True only on the step where the time drops from above BLINK_DURAION to
                        // at or below it, so the tween restarts once rather than every frame: 1.2
                        // falling to 0.98 starts it, while 0.98 falling to 0.8 does not.
                        if (_befRemainingTime > BLINK_DURAION && 
                            BLINK_DURAION >= _remainingTime)
                        {
                            var tweener = view.GetComponent<MRTweener>();
                            if (tweener != null)
                            {
                                if (_remainingTime <= BLINK_DURAION)
                                {
                                    // Enabling, rewinding and then playing forward restarts the
                                    // blink from its first frame.
                                    tweener.enabled = true;
                                    tweener.ResetToBeginning();
                                    tweener.PlayForward();
                                }
                                else
                                {
                                    tweener.enabled = false;
                                }
                            }
                        }
                    }
                    return true;
                }
                case "Remain":
                {
                    UISprite sprite;
                    if ( _TryGetUIWidget<UISprite>(view, out sprite) )
                    {
                        // Fills as time runs out: with a duration of 10 and 2.5 remaining, the
                        // fill is 0.75.
                        sprite.fillAmount = 1f - (_remainingTime/_duration);
                    }
                    return true;
                }
            }

            return base._TrySyncUIView(attrName, view);
        }

        #endregion //Sync
    }
}
