/*
 * Plays an instant self skill that refills the caster's skill points and adds a condition to the
 * caster. After the animation, the emphasis and a 0.65 wait, it charges SkillPointChargeAmount and
 * looks up the caster's controller. If the controller is found, it adds the configured condition,
 * whose value may scale with attack, and then shows the hit effect. SelfTwoConditionSkillStat is a
 * separate mapped stat with three optional fields.
 */
using System.Collections;
using System.Collections.Generic;

using Telreto.ObjectMapper;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Framework.Views;

using UnityEngine;

namespace Telreto.ProjectD.Framework.Models
{
    [Mappable]
    public class ReloadSkillStat
    {
        [MappingField("skill_point_charge_amount", MappingFieldOption.Required)]
        public int      SkillPointChargeAmount;
        [MappingField("condition_duration", MappingFieldOption.Required)]
        public float    ConditionDuration;
        [MappingField("condition_affect_value", MappingFieldOption.Required)]
        public float    ConditionAffectValue;
        /// <summary>
        /// Optional; when it is 0, the condition uses ConditionAffectValue unchanged.
        /// </summary>
        [MappingField("condition_affect_value_scale", MappingFieldOption.Optional)]
        public float    ConditionAffectValueScale;
        [MappingField("condition_id", MappingFieldOption.Required)]
        public string   ConditionID = string.Empty;
    }

    public class ReloadActionSkillModel : ActionSkillModel
    {
        public ReloadActionSkillModel()
        {
        
        }

        public override bool IsInstantSkill 
        { get { return true; } }

        public override bool TryPrepare()
        {
            if (false == this._TryGetSkillStat(out this._skillStat))
            {
                return false;
            }
            
            // A single-target search that ignores enemies and sets IsTargetOwnSelf. The play
            // routine applies everything to the caster itself.
            this.SearchInfo.IsSingleTarget = true;
            this.SearchInfo.IsIgnoreEnemy = true;
            this.SearchInfo.IsIgnoreSameTeam = false;
            this.SearchInfo.IsTargetOwnSelf = true;

            if (false == this._TryGetSkillTypeData<string>("reload_animation_name", out this._reloadAnimationName))
            {
                return false;
            }

            return base.TryPrepare();
        }

        /// <summary>
        /// Nothing takes effect until after the emphasis and the 0.65 wait.
        /// </summary>
        protected override IEnumerator _OnPlayActionSkill(ActionSkillPlayInfo playInfo)
        {
            CharacterModel      casterCharModel = playInfo.CharModel;
            CharacterView       casterCharView = playInfo.CharView;
            CharacterManager    charMgr = playInfo.WorldStageControllable.CharacterManager;

            ObjectEventManager.RaiseEvent(new CreateActorEffectObjectEvent(this._skillStartingEffectID, 
                                                                           casterCharModel.ObjectID, 
                                                                           5f));

            casterCharView.PlaySkillAnimation(this._reloadAnimationName);

            yield return this._StartSkillEmphasis(playInfo, HexMonsterEmphasisType.main_happy);
            yield return this._EndSkillEmphasis(playInfo, 0.15f);

            yield return new WaitForSeconds(0.65f);

            // 언제나 명중
            // 모든 처리는 즉시 완료

            casterCharModel.SetDeltaSkillPoint(this._skillStat.SkillPointChargeAmount);

            // Skill points are already charged at this point, so a failed controller lookup ends
            // the routine with the points given but no condition and no hit effect.
            CharacterController charCtrl;
            if (false == charMgr.TryGetCtrl(casterCharModel.ObjectID, out charCtrl))
            {
                yield break;
            }

            float affectValue = this._skillStat.ConditionAffectValue;

            // The scaled part takes the sign of the base value. With a base of -10, scale 0.1 and
            // attack 50, the result is -10 + 5 × -1 = -15, while a base of 10 gives 15. A base of
            // exactly 0 takes the negative sign.
            if (0f != this._skillStat.ConditionAffectValueScale)
            {
                affectValue += 
                    (this._skillStat.ConditionAffectValueScale * casterCharModel.AttackPoint) * 
                    ((this._skillStat.ConditionAffectValue > 0f) ? 1f : -1f);
            }

            InGameCharConditionController condCtrl = charCtrl.ConditionController;
            condCtrl.AddCondition(casterCharModel,
                                  this.ActionSkillID,
                                  this._skillStat.ConditionID,
                                  this._skillStat.ConditionDuration,
                                  affectValue,
                                  true, 1f);

            ObjectEventManager.RaiseEvent(new CreateActorEffectObjectEvent(this._HitEffectID, casterCharModel.ObjectID));
        }
        
        /// <summary>
        /// Aims at the caster's current target actor, although the play routine acts only on the
        /// caster; a null TargetActorModel makes this throw NullReferenceException.
        /// </summary>
        public override void ChoiceAutoActionTarget(CharacterManager charManager, 
                                                           CharacterModel casterCharModel, 
                                                           out Vector3 groundPos, 
                                                           out List<string> targetObjIDs,
                                                           out List<string> subTargetObjIDs)
        {
            groundPos = casterCharModel.TargetActorModel.CurrentPosition;
            targetObjIDs = new List<string>() {casterCharModel.TargetActorModel.ObjectID};
            subTargetObjIDs = null;
        }
        
        protected ReloadSkillStat      _skillStat = null;

        // 아래는 스킬별 하드코딩으로 리팩토링이 불가한 상태 그대로 남겨질 것들
        private string                      _reloadAnimationName = string.Empty;
    }

    /// <summary>
    /// Mapped values holding one shared duration and two affect values, all marked Optional.
    /// </summary>
    [Mappable]
    public class SelfTwoConditionSkillStat
    {
        [MappingField("condition_duration", MappingFieldOption.Optional)]
        public float    ConditionDuration;
        [MappingField("first_condition_affect_value", MappingFieldOption.Optional)]
        public float    FirstConditionAffectValue;
        [MappingField("second_condition_affect_value", MappingFieldOption.Optional)]
        public float    SecondConditionAffectValue;        
    }    
}
