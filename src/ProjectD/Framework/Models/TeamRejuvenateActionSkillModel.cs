/*
 * Restores skill points, action points and health to the controllers TryFindActiveControllers
 * returns for the caster's team, leaving out the caster. All TeamRejuvenateSkillStat fields are
 * optional and default to zero, so an omitted field adds nothing. TryPrepare reads the casting
 * animation name. The play coroutine raises the starting effect, animates, runs the emphasis,
 * applies the three gains to each returned controller except the caster, then waits 0.65 seconds.
 * Auto targeting points the skill at the caster's current target actor.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Telreto.ObjectMapper;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Views;

namespace Telreto.ProjectD.Framework.Models
{
    [Mappable]
    public class TeamRejuvenateSkillStat
    {
        [MappingField("action_point_charge_amount", MappingFieldOption.Optional)]
        public float ActionPointChargeAmount;

        [MappingField("skill_point_charge_amount", MappingFieldOption.Optional)]
        public int SkillPointChargeAmount;

        [MappingField("heal_point", MappingFieldOption.Optional)]
        public float HealPoint;

        //힐 스킬은 시전자의 정신력에 비례하여 회복된다고 합니다
        [MappingField("heal_scale", MappingFieldOption.Optional)]
        public float HealScale;
    }

    public class TeamRejuvenateActionSkillModel : ActionSkillModel
    {
        protected TeamRejuvenateSkillStat _skillStat;
        string _castingAnimationName = string.Empty;

        /// <summary>
        /// Reports this skill as instant to ActionSkillModel.
        /// </summary>
        public override bool IsInstantSkill { get { return true; } }

        public override bool TryPrepare()
        {
            if (!_TryGetSkillStat(out _skillStat)) {
                // On a stat mapping failure a default all-zero stat is stored so _skillStat is
                // never null, yet preparation still fails.
                _skillStat = new TeamRejuvenateSkillStat();
                return false;
            }

            SearchInfo.IsSingleTarget = false;
            SearchInfo.IsIgnoreEnemy = false;
            SearchInfo.IsIgnoreSameTeam = true;
            if (!_TryGetSkillTypeData("casting_animation_name", out _castingAnimationName)) {
                return false;
            }

            return base.TryPrepare();
        }

        protected override IEnumerator _OnPlayActionSkill(ActionSkillPlayInfo playInfo)
        {
            var casterCharModel = playInfo.CharModel;
            var casterCharView = playInfo.CharView;

            CharacterManager charMgr = playInfo.WorldStageControllable.CharacterManager;

            ObjectEventManager.RaiseEvent(new CreateActorEffectObjectEvent(_skillStartingEffectID, casterCharModel.ObjectID, 5f));
            //spine animation
            casterCharView.PlaySkillAnimation(_castingAnimationName);

            yield return _StartSkillEmphasis(playInfo, "face_angry");
            yield return _EndSkillEmphasis(playInfo, 0.25f);

            List<CharacterController> curTargets = new List<CharacterController>();
            // If no controllers are found the coroutine ends before any gain is applied, and the
            // final wait is skipped.
            if (!playInfo.WorldStageControllable.CharacterManager.TryFindActiveControllers(casterCharModel.TeamID, true,
                false, out curTargets)) {
                yield break;
            }
            
            foreach(var target in curTargets)
            {
                //스킬시전자는 제외
                if(target.CharacterModel.IsObjectID(casterCharModel.ObjectID)) {
                    continue;
                }
                else {
                    var targetModel = target.CharacterModel;
                    targetModel.SetDeltaSkillPoint(_skillStat.SkillPointChargeAmount);
                    targetModel.SetDeltaActionPoint(_skillStat.ActionPointChargeAmount);
                    // Example: HealPoint 100 plus MindPoint 40 times HealScale 0.5 gives 120,
                    // passed to AddHp with the caster as the source.
                    var healPoint = _skillStat.HealPoint + (casterCharModel.MindPoint * _skillStat.HealScale);
                    targetModel.AddHp(healPoint, casterCharModel);
                    ObjectEventManager.RaiseEvent(new CreateActorEffectObjectEvent(_HitEffectID, targetModel.ObjectID));
                }
            }
            yield return new WaitForSeconds(0.65f);
        }

        public override void ChoiceAutoActionTarget(CharacterManager charManager, CharacterModel casterCharModel, out Vector3 groundPos, out List<string> targetObjIDs, out List<string> subTargetObjIDs)
        {
            // Requires the caster to have a TargetActorModel, since its position and ID are read
            // directly. The sub-target list is returned as null, not empty.
            groundPos = casterCharModel.TargetActorModel.CurrentPosition;
            targetObjIDs = new List<string> { casterCharModel.TargetActorModel.ObjectID};
            subTargetObjIDs = null;
        }
    }
}
