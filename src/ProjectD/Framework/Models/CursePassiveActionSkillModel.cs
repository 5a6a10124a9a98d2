/*
 * Passive trigger skill that strikes back at whoever last damaged the caster. It plays a hit
 * effect on that character and adds a curse condition with the configured duration and damage,
 * unless the character dodges. TryPrepare loads the stat block, turns off emphasis and sets a
 * single-target search that ignores the caster's team. It returns true without running the base
 * preparation. The moving phase is empty, so play goes straight to _OnPlayActionSkill.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Managers;
using CharacterController = Telreto.ProjectD.Framework.Controllers.CharacterController;

namespace Telreto.ProjectD.Framework.Models
{
    public class CursePassiveActionSkillModel : TriggerActionSkillModel
    {
        private const string               _conditionID = "condition_dot_006_cursed";
        private const string               _hitEffectID = "skill_oculus_01";

        private Configs.CursePassiveSkillStat  _skillStat          = null;

        public CursePassiveActionSkillModel() : base()
        {
            
        }
        
        public override bool TryPrepare()
        {
            if (!_TryGetSkillStat<Configs.CursePassiveSkillStat>(out _skillStat))
                return false;
            
            IsEmphasisOn = false;
            
            SearchInfo = new ActionSkillTargetSearchInfo();
            SearchInfo.IsSingleTarget = true;
            SearchInfo.IsIgnoreSameTeam = true;
            
            return true;
        }
        
        public override void ChoiceAutoActionTarget(CharacterManager charManager, CharacterModel casterCharModel,
                                                    out Vector3 groundPos, out List<string> targetObjIDs, out List<string> subTargetObjIDs)
        {
            groundPos = casterCharModel.CurrentPosition;
            // The list always holds exactly one entry, whatever LastDamageGiverObjectID contains,
            // so the count check in play passes whenever this method chose the targets.
            targetObjIDs = new List<string>() { casterCharModel.LastDamageGiverObjectID };
            subTargetObjIDs = new List<string>();
        }
        
        protected override IEnumerator _OnMovingActionSkill(ActionSkillPlayInfo playInfo)
        {
            yield break;
        }
        
        protected override IEnumerator _OnPlayActionSkill(ActionSkillPlayInfo playInfo)
        {
            // Only the list's count is checked; the target itself is read again from
            // LastDamageGiverObjectID, so it can differ from the chosen ID if the caster was hit
            // again in between.
            if (playInfo.TargetObjectIDs.Count == 0)
                yield break;
            
            var charMgr = playInfo.WorldStageControllable.CharacterManager;
            var charModel = playInfo.CharModel;
            string targetObjectID = charModel.LastDamageGiverObjectID;
            
            CharacterController targetCtrl = null;
            // If the last damage giver has no controller, the skill ends with no effect.
            if (!charMgr.TryGetCtrl(targetObjectID, out targetCtrl))
                yield break;
            
            var targetModel = targetCtrl.CharacterModel;
            if (!targetModel.IsDodgeSucceed())
            {
                ObjectEventManager.RaiseEvent(new CreateActorEffectObjectEvent(_hitEffectID, targetObjectID));
                // The curse is tied to this caster and this skill's ID, and its duration and
                // damage come from the stat block.
                targetCtrl.ConditionController.AddCondition(charModel, ActionSkillID, _conditionID,
                                                            _skillStat.CurseDuration,
                                                            _skillStat.CurseDamage, true);
            }
            else
            {
                ObjectEventManager.RaiseEvent(new ActorDodgedObjectEvent(targetModel));
            }
        }
    }
}
