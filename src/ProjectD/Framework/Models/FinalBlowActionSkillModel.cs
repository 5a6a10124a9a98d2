/*
 * Runs the final-blow skill: the caster dashes to a chosen point and strikes an ellipse around it.
 * TryPrepare loads stats, sets a fixed size-4 circle search, and reads the animation, area and
 * effect IDs. _OnPlayActionSkill records the dash destination in _dashTargetCoord and binds a
 * Spine event handler before playing the attack animation. When the "broadcast_start_moving" event
 * fires, the handler spawns the jump effect and starts the dash. After the emphasis, the coroutine
 * spawns the arrive effect, applies splash damage and conditions, and creates the area effect. It
 * unbinds the handler after 0.83 seconds.
 */
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Framework.Views;
using Spine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Telreto.ProjectD.Framework.Models
{
    public class FinalBlowActionSkillModel : ActionSkillModel
    {
        private FinalBlowSkillStat _skillStat;
        /// <summary>
        /// This is state shared between the coroutine and the Spine callback. It is written from
        /// the selected position before the animation plays and read when the move event fires.
        /// </summary>
        private HexCoord2 _dashTargetCoord = HexCoord2.ZERO;
        private string _attackAnimationName = string.Empty;
        private string _areaTargetConditionID = string.Empty;
        private string _areaOfEffectID = string.Empty;
        private string _jumpEffectID = string.Empty;
        private string _arriveEffectID = string.Empty;

        public FinalBlowActionSkillModel() : base() { }

        public override bool TryPrepare()
        {
            if (!_TryGetSkillStat(out _skillStat))
                return false;

            // The search size is fixed at 4 here rather than read from skill data.
            SearchInfo.IsAOESkill = true;
            SearchInfo.IsSingleTarget = false;
            SearchInfo.IsIgnoreEnemy = false;
            SearchInfo.IsIgnoreSameTeam = true;
            SearchInfo.MainSearchSize = 4;
            SearchInfo.MainTargetType = ActionSkillTargetType.MULTI;
            SearchInfo.MainAreaType = ActionSkillAreaType.CIRCLE;

            if (!_TryGetSkillTypeData("attack_animation_name", out _attackAnimationName))
                return false;
            if (!_TryGetSkillTypeData("area_of_effect_id", out _areaOfEffectID))
                return false;
            if (!_TryGetSkillTypeData("area_target_condition_id", out _areaTargetConditionID))
                return false;
            if (!_TryGetSkillTypeEffectID("jump_effect_id", out _jumpEffectID))
                return false;
            if (!_TryGetSkillTypeEffectID("arrive_effect_id", out _arriveEffectID))
                return false;

            return base.TryPrepare();
        }

        protected override IEnumerator _OnPlayActionSkill(ActionSkillPlayInfo playInfo)
        {
            var casterCharModel = playInfo.CharModel;
            var casterCharView = playInfo.CharView;
            var casterMover = playInfo.Mover;
            var charMgr = playInfo.WorldStageControllable.CharacterManager;

            Controllers.CharacterController casterCtrl;
            charMgr.TryGetCtrl(playInfo.CharModel.ObjectID, out casterCtrl);

            // Only the first target becomes the caster's target model, and only when its controller
            // is found.
            if (playInfo.TargetObjectIDs.Count > 0)
            {
                var targetObjID = playInfo.TargetObjectIDs[0];
                CharacterModel targetModel = null;
                Controllers.CharacterController targetCtrl;
                if (charMgr.TryGetCtrl(targetObjID, out targetCtrl))
                {
                    targetModel = targetCtrl.CharacterModel;
                    casterCtrl.SetTargetModel(targetModel);
                }
            }

            // This must be set before binding and playing the animation, because the move event
            // can fire at any point during it.
            _dashTargetCoord = new HexCoord2(playInfo.SelectedPosition);

            casterCharView.BindSkillSpineEventRaised((Spine.Event spineEvent) =>
            {
                // The handler is given null as the target model, and the move case does not use
                // it.
                _OnStatePlayingSpineEventRaised(spineEvent, casterMover, casterCharModel, null);
            });
            casterCharView.PlaySkillAnimation(_attackAnimationName);

            yield return _StartSkillEmphasis(playInfo, "main_angry");
            yield return _EndSkillEmphasis(playInfo, 0.3f);

            // This reads the caster's position at the moment the emphasis ends, so the effect
            // lands wherever the dash has carried the caster by then.
            ObjectEventManager.RaiseEvent(new Events.CreateEffectObjectEvent(_arriveEffectID, casterCharModel.CurrentPosition));

            // Damage is centred on the selected position, not on where the caster ends up.
            _ApplySplashDamages(playInfo.WorldStageControllable.CharacterManager, casterCharModel, playInfo.SelectedPosition);
            _MakeAOE(_areaOfEffectID, playInfo, _skillStat.AoeDuration, _skillStat.AoeAffectValue);

            // The dash passes CubicEaseIn to TryStartMoving itself, so this leaves the mover on
            // linear easing once the skill is done.
            casterMover.SetEasingType(EasingType.Linear);

            yield return new WaitForSeconds(0.83f);

            // Unbinding after the wait stops move events from later animations triggering another
            // dash.
            casterCharView.UnbindSkillSpineEventRaised();
        }

        private void _OnStatePlayingSpineEventRaised(Spine.Event spineEvent, HexMover casterMover, CharacterModel casterCharModel, CharacterModel targetCharModel)
        {
            // Only the "broadcast_start_moving" event does anything; every other Spine event name
            // is ignored.
            switch (spineEvent.Data.Name)
            {
                case "broadcast_start_moving":
                    {
                        ObjectEventManager.RaiseEvent(new Events.CreateEffectObjectEvent(_jumpEffectID, casterCharModel.CurrentPosition));

                        _DashToTarget(casterMover, _dashTargetCoord);
                    }
                    break;

                default:
                    break;
            }
        }

        private void _DashToTarget(HexMover mover, HexCoord2 targetCoord)
        {
            var moveTotalTime = 0.3f;
            var easingType = EasingType.CubicEaseIn;

            // The hex distance decides the speed, so the dash always aims to take 0.3 seconds. For
            // example, 6 hexes gives a speed of 20 per second. A caster already on the target
            // coord gets a distance and speed of 0.
            int dist = HexHelper.Trace(mover.CurrentFrameCoord, targetCoord, int.MaxValue, null);
            float speed = dist / moveTotalTime;
            if (mover.TryStartMoving(targetCoord, speed, easingType))
            {
            }
        }

        /// <summary>
        /// Builds one damage model and reuses it for every target found in the ellipse.
        /// </summary>
        private void _ApplySplashDamages(Managers.CharacterManager charManager, CharacterModel casterCharModel, Vector3 centerPosition)
        {
            var damageModel = new DamageModel(_skillStat.SkillDamage, casterCharModel);
            damageModel.SetElementalType(ElementalType);
            damageModel.SetDamageType(DamageType.SkillDamage);
            damageModel.SetAttackScale(_skillStat.DamageScale);

            List<Controllers.CharacterController> results;
            // The search area is SearchInfo's ellipse main area around the centre, which is also
            // passed the caster's position.
            if (charManager.TryFindSkillAreaControllers(casterCharModel.TeamID, false, true, SearchInfo.GetEllipseMainArea(centerPosition, casterCharModel.CurrentPosition), out results))
            {
                foreach (var ctrl in results)
                {
                    var charModel = ctrl.CharacterModel;

                    // A target that dodges gets only the dodge event: no damage and no area
                    // condition.
                    if (!charModel.IsDodgeSucceed())
                    {
                        _ApplyDamageModel(casterCharModel, charModel, damageModel);
                        // The condition is credited to the caster and this skill's ID and lasts
                        // the stat's ConditionDuration.
                        ctrl.ConditionController.AddCondition(casterCharModel, ActionSkillID, _areaTargetConditionID, _skillStat.ConditionDuration);
                    }
                    else
                    {
                        ObjectEventManager.RaiseEvent(new Events.ActorDodgedObjectEvent(charModel));
                    }
                }
            }
        }

        public override void ChoiceAutoActionTarget(Managers.CharacterManager charManager, CharacterModel casterCharModel, out Vector3 groundPos, out List<string> targetObjIDs, out List<string> subTargetObjIDs)
        {
            // Aims at the caster's current target actor, as a single ID with no sub-targets.
            groundPos = casterCharModel.TargetActorModel.CurrentPosition;
            targetObjIDs = new List<string>() { casterCharModel.TargetActorModel.ObjectID };
            subTargetObjIDs = null;
        }
    }
}
