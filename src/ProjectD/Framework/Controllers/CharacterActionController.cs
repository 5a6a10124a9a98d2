/*
 * Turns action-skill object events into selection, cancellation and playback for one bound
 * character. Every controller receives every event, so most handlers first compare the event's
 * object ID with the bound model. While a skill is selected, in-game time is slowed until the
 * skill is deselected or the character dies. An area selection raises a start event, whose handler
 * deselects the skill, applies its skill-point change, stops movement and runs the play coroutine.
 * The model, view and HexMover must be bound before events arrive, since the handlers dereference
 * them.
 */
#region

using System.Collections;
using System.Collections.Generic;
using Telreto.ProjectD.Content.Events;
using Telreto.ProjectD.Content.Types;
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Framework.Views;
using UnityEngine;

#endregion

namespace Telreto.ProjectD.Framework.Controllers
{
    public class CharacterActionController : WorldObjectController
    {
        /// <summary>
        /// Holds coroutine handles of skill condition routines, keyed by skill ID. Nothing in this
        /// class removes entries, so each skill's condition routine starts at most once per
        /// controller.
        /// </summary>
        private Dictionary<string, YieldInstruction> _actionSkillCondition = new Dictionary<string, YieldInstruction>();
        private CharacterModel _charModel;
        private CharacterView _charView;
        private HexMover _mover;

        /// <summary>
        /// Registration follows the component's enabled state, so a disabled controller ignores all
        /// action-skill events.
        /// </summary>
        public override void OnEnable()
        {
            ObjectEventManager.RegisterEvent<ActionSkillStartObjectEvent>(_OnStartAction);
            ObjectEventManager.RegisterEvent<ActionSkillEndObjectEvent>(_OnEndAction);
            ObjectEventManager.RegisterEvent<ActionSkillSelectedObjectEvent>(_OnSelectedAction);
            ObjectEventManager.RegisterEvent<ActionSkillAreaSelectObjectEvent>(_OnAreaSelected);
            ObjectEventManager.RegisterEvent<ActionSkillCancelObjectEvent>(_OnActionCancel);
            ObjectEventManager.RegisterEvent<ActionSkillTriggerObjectEvent>(_OnActionSkillTrigger);
        }


        public override void OnDisable()
        {
            ObjectEventManager.UnregisterEvent<ActionSkillStartObjectEvent>(_OnStartAction);
            ObjectEventManager.UnregisterEvent<ActionSkillEndObjectEvent>(_OnEndAction);
            ObjectEventManager.UnregisterEvent<ActionSkillSelectedObjectEvent>(_OnSelectedAction);
            ObjectEventManager.UnregisterEvent<ActionSkillAreaSelectObjectEvent>(_OnAreaSelected);
            ObjectEventManager.UnregisterEvent<ActionSkillCancelObjectEvent>(_OnActionCancel);
            ObjectEventManager.UnregisterEvent<ActionSkillTriggerObjectEvent>(_OnActionSkillTrigger);
        }

        private void _OnActionCancel(ActionSkillCancelObjectEvent ev)
        {
            // Every cancel event clears selection on this character's skills, whatever its object
            // ID. Only a matching ID also cancels a skill that is being prepared.
            foreach (ActionSkillModel model in _charModel.ActionSkillModels)
            {
                model.SetSelected(false);
            }

            if (_charModel.IsObjectID(ev.ObjectID) && _charModel.IsActionSkillPreparing)
            {
                ActionSkillModel preparingSkillModel = _charModel.ActionSkillModels.Find(m => m.IsPreparing);
                if (preparingSkillModel != null)
                {
                    preparingSkillModel.TryCancelSkill();
                }
            }
        }

        private void _OnAreaSelected(ActionSkillAreaSelectObjectEvent ev)
        {
            // There is no object ID check here: whichever of this character's skills is selected
            // is started at the event's ground position and targets. It goes through a start
            // event, which _OnStartAction picks up by object ID.
            ActionSkillModel selectedSkill = _charModel.ActionSkillModels.Find(m => m.IsSelected);

            if (selectedSkill != null)
            {
                ObjectEventManager.RaiseEvent(new ActionSkillStartObjectEvent(_charModel.ObjectID,
                    _charModel.TeamModel.IsHumanTeam,
                    selectedSkill.ActionSkillID,
                    selectedSkill.SearchInfo,
                    ev.GroundPosition,
                    ev.TargetObjectIDs,
                    ev.SubTargetObjectIDs));

                // Deselecting ends the _SlowTime wait for this skill.
                selectedSkill.SetSelected(false);
            }
        }

        private void _OnSelectedAction(ActionSkillSelectedObjectEvent ev)
        {
            if (!_charModel.IsObjectID(ev.ObjectID))
            {
                return;
            }

            // Selection is refused until the action point is charged.
            if (!_charModel.IsActionPointCharged)
            {
                return;
            }

            // Selecting the skill that is already selected does nothing, so no second _SlowTime
            // routine starts for it.
            ActionSkillModel selectedModel = _charModel.ActionSkillModels.Find(m => m.IsSelected);
            if (selectedModel != null && selectedModel.ActionSkillID == ev.ActionSkillID)
            {
                return;
            }

            // Only the matching skill is selected, and only if it is usable; all others are
            // deselected. If the matching skill is not usable, the previous selection is still
            // cleared.
            foreach (ActionSkillModel model in _charModel.ActionSkillModels)
            {
                if (model.ActionSkillID.Equals(ev.ActionSkillID))
                {
                    if (model.IsUsable)
                    {
                        model.SetSelected(true);
                        StartCoroutine(_SlowTime(model));
                    }
                }
                else
                {
                    model.SetSelected(false);
                }
            }
        }

        private void _OnActionSkillTrigger(ActionSkillTriggerObjectEvent ev)
        {
            if (!_charModel.IsObjectID(ev.ObjectID))
            {
                return;
            }

            TriggerActionSkillModel triggerSkillModel = _charModel.TriggerActionSkillModel;
            if (triggerSkillModel == null)
            {
                return;
            }

            // A triggered skill is skipped while it is playing or preparing.
            if (triggerSkillModel.IsPlaying || triggerSkillModel.IsPreparing)
            {
                return;
            }

            // Only an event with a matching trigger type starts the auto skill, using the stage's
            // CharacterManager and this model.
            if (triggerSkillModel.TriggerType != ev.PlayTriggerType)
            {
                return;
            }

            CharacterManager charManager = WorldStageControllable.CharacterManager;
            triggerSkillModel.StartAutoActionSkill(charManager, _charModel);
        }

        /// <summary>
        /// Adds the targeting time scale under a tag, then polls each frame until the skill is
        /// deselected or the character dies. Afterward the scale is removed only if no skill is
        /// selected or the character is dead. For example, switching from skill A to skill B
        /// deselects A; A's routine then finds B selected and leaves the scale, and B's own routine
        /// removes it later.
        /// </summary>
        private IEnumerator _SlowTime(ActionSkillModel selectedSkill)
        {
            AppConfig cfg = StaticSingleton<AppConfig>.Instance;
            TimeManager.Instance.AddInGameTimeScale(cfg.InGameTargetingTimeScaleRate, cfg.InGameTargetingTimeScaleTag);
            while (selectedSkill.IsSelected && _charModel.IsAlive)
            {
                yield return null;
            }

            bool selectedSkillIsNull = _charModel.ActionSkillModels.Find(m => m.IsSelected) == null;
            if (selectedSkillIsNull || !_charModel.IsAlive)
            {
                TimeManager.Instance.RemoveInGameTimeScale(cfg.InGameTargetingTimeScaleTag);
            }
        }

        private void _OnStartAction(ActionSkillStartObjectEvent ev)
        {
            // Skills not on this character's list are ignored. Deselecting before playing ends
            // this skill's _SlowTime wait.
            if (_charModel.ObjectID == ev.ObjectID)
            {
                ActionSkillModel actionSkillModel = null;
                if (!_charModel.TryFindActionSkillModel(ev.ActionSkillID, out actionSkillModel))
                {
                    return;
                }

                actionSkillModel.SetSelected(false);
                _StartAction(actionSkillModel, ev.SelectPosition, ev.TargetObjectIDs, ev.SubTargetObjectIDs);
            }
        }

        private void _OnEndAction(ActionSkillEndObjectEvent ev)
        {
            if (_charModel.IsObjectID(ev.ObjectID))
            {
                _StopAction();
            }
        }

        #region Action Play

        public void BindCharacterModel(CharacterModel charModel)
        {
            _charModel = charModel;
        }

        public void BindCharacterView(CharacterView charView)
        {
            _charView = charView;
        }

        public void BindHexMover(BaseMover mover)
        {
            // Any other BaseMover type leaves _mover null, but _StartAction needs a HexMover.
            _mover = mover as HexMover;
        }

        public class ActionPlayInfo
        {
            // Hacky..

            public CharacterModel charModel { get; private set; }
            public CharacterView charView { get; private set; }
        }

        private void _StartAction(ActionSkillModel actionSkillModel, Vector3 selectedPosition,
            List<string> targetObjectIDs, List<string> subTargetObjectIDs)
        {
            // The skill's point delta is applied first; playback is then announced to windows and
            // to the tutorial step tracker.
            _charModel.SetDeltaSkillPoint(actionSkillModel.SkillPointDelta);
            // NOTE: OnPlayingEvent를 여기서 raise한다.
            WindowEventManager.RaiseEvent(new ActionSkillOnPlayingWindowEvent(_charModel.ObjectID,
                actionSkillModel.ActionSkillID, actionSkillModel.ElementalType,
                actionSkillModel.IsPlayLandscapeOverlay));
            ObjectEventManager.RaiseEvent(new InGameTutorialStepObjectEvent(InGameTutorialStepType.SKILL_START));

            var playInfo = new ActionSkillModel.ActionSkillPlayInfo
            {
                CharModel = _charModel,
                CharView = _charView,
                WorldStageControllable = WorldStageControllable,
                SelectedPosition = selectedPosition,
                Mover = _mover,
                TargetObjectIDs = targetObjectIDs,
                SubTargetObjectIDs = subTargetObjectIDs
            };

            // Any active move is stopped before the skill coroutine starts.
            if (_mover.IsMoving)
            {
                _mover.StopMoving();
            }

            StartCoroutine(actionSkillModel.PlayActionSkill(playInfo));

            // The play coroutine runs on every start, but the condition coroutine runs only on the
            // first start of each skill ID.
            if (!_actionSkillCondition.ContainsKey(actionSkillModel.ActionSkillID))
            {
                _actionSkillCondition.Add(actionSkillModel.ActionSkillID,
                    StartCoroutine(actionSkillModel.StartActionSkillCondition(playInfo)));
            }
        }

        private void _StopAction()
        {
        }

        #endregion
    }
}
