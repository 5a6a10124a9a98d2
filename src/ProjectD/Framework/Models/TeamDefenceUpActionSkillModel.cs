/*
 * Gives every actor not on an enemy team of the caster, the caster included, a team buff condition
 * whose value grows with the caster's attack. TeamDefenceUpSkillStat holds the duration, a flat
 * affect value, and AffectScale, which is 0.3 when omitted. TryPrepare targets the caster itself
 * and reads the animation name and condition ID. The play coroutine shows the animation, starting
 * effect and emphasis, waits 0.65 seconds through TimeManager, then adds the condition with a hit
 * effect to each matching controller.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using Telreto.ObjectMapper;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Views;

namespace Telreto.ProjectD.Framework.Models
{
    [Mappable]
    public class TeamDefenceUpSkillStat
    {
        [MappingField("condition_duration", MappingFieldOption.Required)]
        public float ConditionDuration;

        [MappingField("condition_affect_value", MappingFieldOption.Required)]
        public float ConditionAffectValue;

        [MappingField("affect_scale", MappingFieldOption.Optional)]
        public float AffectScale = 0.3f;
    }

    public class TeamDefenceUpActionSkillModel : ActionSkillModel
    {
        TeamDefenceUpSkillStat _skillStat;
        string _teamBuffAnimationName = string.Empty;
        string _teamBuffConditionID = string.Empty;

        /// <summary>
        /// Reports this skill as instant to ActionSkillModel.
        /// </summary>
        public override bool IsInstantSkill { get { return true; } }

        public override bool TryPrepare()
        {
            if (!_TryGetSkillStat(out _skillStat)) {
                return false;
            }

            SearchInfo.IsTargetOwnSelf = true;
            // The caster stays in its own search, matching the caster being buffed below.
            SearchInfo.IsIgnoreSelf = false;
            if (!_TryGetSkillTypeData("team_buff_animation_name", out _teamBuffAnimationName)) {
                return false;
            }
            if (!_TryGetSkillTypeData("team_buff_condition_id", out _teamBuffConditionID)) {
                return false;
            }

            return base.TryPrepare();
        }

        protected override IEnumerator _OnPlayActionSkill(ActionSkillPlayInfo playInfo)
        {
            var casterCharModel = playInfo.CharModel;
            var casterCharView = playInfo.CharView;

            casterCharView.PlaySkillAnimation(_teamBuffAnimationName);
            ObjectEventManager.RaiseEvent(new CreateActorEffectObjectEvent(_skillStartingEffectID, casterCharModel.ObjectID));

            yield return _StartSkillEmphasis(playInfo, "main_angry");
            yield return _EndSkillEmphasis(playInfo, 0.15f);

            yield return BehaviourSingleton<TimeManager>.Instance.WaitForTimeSpan(0.65f);

            CharacterManager charMgr = playInfo.WorldStageControllable.CharacterManager;
            // Keeps controllers whose team model does not count the caster's team as an enemy, so
            // the caster and its allies all pass, and casts each one to CharacterController with
            // as.
            List<CharacterController> teamCtrlList = charMgr.TotalActorControllers.Where(ctrl => ((!ctrl.TeamModel.IsEnemyTeamID(casterCharModel.TeamID)))).Select(ctrl => (ctrl as CharacterController)).ToList();
            if (teamCtrlList != null && teamCtrlList.Count > 0)
            {
                foreach (var ctrl in teamCtrlList)
                {
                    var targetModel = ctrl.CharacterModel;
                    ObjectEventManager.RaiseEvent(new CreateActorEffectObjectEvent(_HitEffectID, targetModel.ObjectID));
                    // The affect value is the flat value plus the caster's attack times
                    // AffectScale. Example: 10 + 50 * 0.3 = 25.
                    ctrl.ConditionController.AddCondition(casterCharModel, ActionSkillID, _teamBuffConditionID, _skillStat.ConditionDuration, _skillStat.ConditionAffectValue + casterCharModel.AttackPoint * _skillStat.AffectScale);
                }
            }
        }
    }
}
