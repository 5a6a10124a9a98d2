/*
 * Makes the caster leap to a chosen point, taunt the enemies within a circle there, and take a
 * condition on itself. LeapTauntSkillStat holds the taunt size and duration and the caster
 * condition's scale and duration. During a cast a Spine animation event starts the dash, reading
 * _dashTargetCoord, which the play coroutine sets before it binds the handler. The coroutine waits
 * a fixed delay and then applies the taunt, so the handler must stay bound until then. Afterward
 * it adds the caster's condition, unbinds the handler, and waits out the rest of the animation.
 */
namespace Telreto.ProjectD.Framework.Models {
    using Telreto.ObjectMapper;
    using Telreto.ProjectD.Framework.Controllers;
    using Telreto.ProjectD.Framework.Events;
    using Telreto.ProjectD.Framework.Managers;
    using Telreto.ProjectD.Framework.Protos;
    using Telreto.ProjectD.Framework.Views;
    using Telreto.ProjectD.Framework.Types;
    using Telreto.ProjectD.Framework;
    using Spine;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;

    [Mappable]
    public class LeapTauntSkillStat {
        [MappingField("reduce_scale", MappingFieldOption.Required)]
        public float ReduceScale = 50f;
        [MappingField("duration", MappingFieldOption.Required)]
        public float ReduceDuration = 3f;
        [MappingField("taunt_size", MappingFieldOption.Required)]
        public int TauntAreaSize = 3;
        [MappingField("taunt_duration", MappingFieldOption.Required)]
        public float TauntDuration = 3f;
    }

    public class LeapTauntActionSkillModel : ActionSkillModel {
        private LeapTauntSkillStat _skillStat = null;

        /// <summary>
        /// Set at the start of each cast and read later by the Spine event handler when the dash
        /// starts.
        /// </summary>
        private HexCoord2 _dashTargetCoord = HexCoord2.ZERO;

        private string _playAnimationName = string.Empty;
        private string _casterConditionID = string.Empty;
        private string _tauntConditionID = string.Empty;
        private string _jumpEffectID = string.Empty;
        private string _tauntEffectID = string.Empty;

        public LeapTauntActionSkillModel() {
        }

        public override bool TryPrepare() {
            if (_TryGetSkillStat(out _skillStat) == false) {
                // On failure a default-initialized stat is still assigned, so _skillStat is not
                // null even though TryPrepare returns false.
                _skillStat = new LeapTauntSkillStat();
                return false;
            }

            base.SearchInfo.IsSingleTarget = false;
            base.SearchInfo.IsIgnoreEnemy = false;
            base.SearchInfo.IsIgnoreSameTeam = true;

            base.SearchInfo.MainTargetType = ActionSkillTargetType.MULTI;
            // The taunt area size from the stat becomes the main search size.
            base.SearchInfo.MainSearchSize = _skillStat.TauntAreaSize;
            base.SearchInfo.MainAreaType = ActionSkillAreaType.CIRCLE;

            if (_TryGetSkillTypeData<string>("play_animation_name", out _playAnimationName) == false)
                return false;
            if (_TryGetSkillTypeEffectID("jump_effect_id", out _jumpEffectID) == false)
                return false;
            if (_TryGetSkillTypeEffectID("taunt_effect_id", out _tauntEffectID) == false)
                return false;
            if (_TryGetSkillTypeData<string>("taunt_condition_id", out _tauntConditionID) == false)
                return false;
            if (_TryGetSkillTypeData<string>("caster_condition_id", out _casterConditionID) == false)
                return false;

            return base.TryPrepare();
        }

        protected override IEnumerator _OnPlayActionSkill(ActionSkillPlayInfo playInfo) {
            CharacterModel casterCharModel = playInfo.CharModel;
            CharacterView casterCharView = playInfo.CharView;
            HexMover casterMover = playInfo.Mover;
            CharacterManager charMgr = playInfo.WorldStageControllable.CharacterManager;

            _dashTargetCoord = new HexCoord2(playInfo.SelectedPosition);

            // The handler captures this cast's mover and caster, and passes null for the target
            // model.
            CharacterView.SpineEvent advAction = spineEvent => _OnStatePlayingSpineEventRaised(spineEvent, casterMover, casterCharModel, null);
            casterCharView.BindSkillSpineEventRaised(advAction);

            // aniDuration stays 0 if the duration lookup fails. interactDelay is both the wait
            // before the taunt and the amount taken off the final wait.
            float aniDuration = 0f;
            float interactDelay = 0.6f;

            // The caster turns toward the landing point before the animation starts, so the leap
            // plays in that direction.
            casterCharModel.ChangeFrontDirectionForTargetPosition(playInfo.SelectedPosition);
            casterCharView.SyncFrontDirection();

            casterCharView.PlaySkillAnimation(_playAnimationName);
            ObjectEventManager.RaiseEvent(new CreateEffectObjectEvent(_skillStartingEffectID, _CharModel.CurrentPosition));

            if (casterCharView.TryGetAnimationDuration(_playAnimationName, out aniDuration) == true) { }

            yield return _StartSkillEmphasis(playInfo, "main_angry");
            yield return _EndSkillEmphasis(playInfo, 0.3f);

            yield return new WaitForSeconds(interactDelay);

            // Placed at the caster's current position, which is the landing spot once the dash has
            // run.
            ObjectEventManager.RaiseEvent(new CreateEffectObjectEvent(_tauntEffectID, casterCharModel.CurrentPosition));

            List<CharacterController> targetCtrls = null;

            // The taunt area is centred on the selected position, with the team filters taken from
            // SearchInfo.
            if (charMgr.TryFindSkillAreaControllers(casterCharModel.TeamID, SearchInfo.IsIgnoreEnemy, SearchInfo.IsIgnoreSameTeam, SearchInfo.GetEllipseMainArea(playInfo.SelectedPosition, casterCharModel.CurrentPosition), out targetCtrls) == true) {
                foreach (CharacterController ctrl in targetCtrls) {
                    if (ctrl.CharacterModel.IsDodgeSucceed() == false) {
                        ObjectEventManager.RaiseEvent(new CreateActorEffectObjectEvent(_HitEffectID, ctrl.CharacterModel.ObjectID));
                        CharacterView enemyCharView = ctrl.CharacterView;
                        // The angry face lasts as long as the taunt condition it accompanies.
                        enemyCharView.PlayFace(CharacterFaceType.Angry, _skillStat.TauntDuration, true);
                        ctrl.ConditionController.AddCondition(casterCharModel, base.ActionSkillID, _tauntConditionID, _skillStat.TauntDuration);
                    }
                    else {
                        ObjectEventManager.RaiseEvent(new ActorDodgedObjectEvent(ctrl.CharacterModel));
                    }
                }
            }

            CharacterController casterCharCtrl;
            if (charMgr.TryGetCtrl(casterCharModel.ObjectID, out casterCharCtrl) == true) {
                // Unlike the taunt, this condition passes ReduceScale as an extra value and lasts
                // ReduceDuration.
                casterCharCtrl.ConditionController.AddCondition(casterCharModel, base.ActionSkillID, _casterConditionID, _skillStat.ReduceDuration, _skillStat.ReduceScale);
            }

            // After this point no dash can start, so a "broadcast_start_moving" event that has not
            // fired yet no longer moves the caster.
            casterCharView.UnbindSkillSpineEventRaised();

            // This waits for the animation time left after interactDelay. For example, a
            // 1.8-second animation gives 1.2 seconds; emphasis time is not taken off, and a failed
            // lookup gives -0.6.
            yield return new WaitForSeconds(aniDuration - interactDelay);
        }

        /// <summary>
        /// Only "broadcast_start_moving" is acted on; any other event name falls through with no
        /// effect.
        /// </summary>
        private void _OnStatePlayingSpineEventRaised(Spine.Event spineEvent, HexMover casterMover, CharacterModel casterCharModel, CharacterModel targetCharModel) {
            switch (spineEvent.Data.Name) {
                case "broadcast_start_moving": {
                    ObjectEventManager.RaiseEvent(new CreateEffectObjectEvent(_jumpEffectID, casterCharModel.CurrentPosition));
                    _DashToTarget(casterMover, _dashTargetCoord);
                }
                break;
            }
        }

        private void _DashToTarget(HexMover mover, HexCoord2 targetCoord) {
            const float dashTime = 0.3f;
            const EasingType easingType = EasingType.CircEaseOut;

            float speed;
            int distance = HexHelper.Trace(mover.CurrentFrameCoord, targetCoord, int.MaxValue);
            // The speed is set so the dash always takes 0.3 seconds: 6 hexes gives 6 / 0.3 = 20
            // per second, and 0 hexes gives speed 0.
            speed = distance / dashTime;

            // The result is not checked, so if moving cannot start the caster stays where it is.
            if (mover.TryStartMoving(targetCoord, speed, easingType)) {
            }
        }
    }
}
