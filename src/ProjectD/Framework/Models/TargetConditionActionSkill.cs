/*
 * Puts one condition on a single target and then runs a crowd-control follow-up on that target.
 * TargetConditionActionSkillStat holds the condition ID, duration and affect value, and has
 * defaults for mapped data that leaves them out. TryPrepare sets up a single-target search that
 * skips the caster's own team. The play coroutine takes the first target ID, plays the cast
 * animation, starting effect and emphasis, and rolls the target's dodge. It then checks whether
 * the target now carries a live condition with that ID before showing the hit effect and calling
 * _CancelActionSkill with the target's ID.
 */
using System.Collections;

using Telreto.ObjectMapper;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Controllers;
 using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Views;

namespace Telreto.ProjectD.Framework.Models
{
    [Mappable]
    public class TargetConditionActionSkillStat
    {
        /// <summary>
        /// All three fields are optional; an omitted affect value stays 0, while the ID and the
        /// 3-second duration keep the defaults below.
        /// </summary>
        [MappingField("condition_affect_value", MappingFieldOption.Optional)]
        public float ConditionAffectValue;

        [MappingField("condition_id", MappingFieldOption.Optional)]
        public string ConditionID = "condition_cc_001_stunned";

        [MappingField("condition_duration", MappingFieldOption.Optional)]
        public float ConditionDuration = 3f;
    }

    public class TargetConditionActionSkill : ActionSkillModel
    {
        TargetConditionActionSkillStat _skillStat;
        string _castingAnimationName = string.Empty;
        /// <summary>
        /// Reports to ActionSkillModel that this skill contains crowd control.
        /// </summary>
        protected override bool _containCrowdControl { get { return true; } }

        public override bool TryPrepare()
        {
            if (!_TryGetSkillStat(out _skillStat)) {
                // When stat mapping fails, a default stat is still stored so _skillStat is never
                // null, but preparation reports failure.
                _skillStat = new TargetConditionActionSkillStat();
                return false;
            }

            SearchInfo.IsSingleTarget = true;
            SearchInfo.IsIgnoreEnemy = false;
            SearchInfo.IsIgnoreSameTeam = true;
            if (!_TryGetSkillTypeData("casting_animation_name", out _castingAnimationName)) {
                return false;
            }

            return base.TryPrepare();
        }
        
        protected override IEnumerator _OnPlayActionSkill(ActionSkillPlayInfo playInfo)
        {
            var charModel = playInfo.CharModel;
            var charView = playInfo.CharView;
            var charMgr = playInfo.WorldStageControllable.CharacterManager;

            // Only the first target is used. An empty list, or a target without a controller, ends
            // the skill before any animation plays.
            if (playInfo.TargetObjectIDs.Count == 0) {
                yield break;
            }
            string targetObjID = playInfo.TargetObjectIDs[0];
            CharacterController targetCtrl;
            if (!charMgr.TryGetCtrl(targetObjID, out targetCtrl)) {
                yield break;
            }
            var targetModel = targetCtrl.CharacterModel;

            charView.PlaySkillAnimation(_castingAnimationName);
            ObjectEventManager.RaiseEvent(new CreateActorEffectObjectEvent(_skillStartingEffectID, _CharModel.ObjectID));

            yield return _StartSkillEmphasis(playInfo, "main_happy");
            yield return _EndSkillEmphasis(playInfo, 0.15f);


            //새로 발동된 condition
            if (!targetModel.IsDodgeSucceed()) {
                targetCtrl.ConditionController.AddCondition(_CharModel, ActionSkillID, _skillStat.ConditionID, _skillStat.ConditionDuration, _skillStat.ConditionAffectValue, true);
            }
            else {
                ObjectEventManager.RaiseEvent(new ActorDodgedObjectEvent(targetModel));
            }

            // Scans the target's conditions rather than relying on the add call. The flag is
            // therefore also true when a dodging target already had a live condition with the same
            // ID.
            bool isAddedCondition = false;
            foreach (var eachModel in targetModel.ConditionModels) {
                if (eachModel.IsExpired || eachModel.IsRemoveReserved) {
                    continue;
                }

                if (eachModel.ConditionID == _skillStat.ConditionID) {
                    isAddedCondition = true;
                    break;
                }
            }
            //CC Condition 이라서 타겟이 어지러지는(?)효과 연출
            if (isAddedCondition) {
                // The hit effect lasts as long as the condition and is skipped when no hit effect
                // ID is set.
                if (_HitEffectID != string.Empty) {
                    ObjectEventManager.RaiseEvent(new CreateActorEffectObjectEvent(_HitEffectID, targetModel.ObjectID, _skillStat.ConditionDuration));
                }
                _CancelActionSkill(targetModel.ObjectID);
            }
        }
    }
}
