/*
 * Defines a single-target skill that damages one target and then puts a condition on it, along
 * with the stat record the skill is loaded from. TryPrepare reads the stat and the attack
 * animation. _OnPlayActionSkill plays the animation and emphasis, waits a delay derived from
 * _InteractDelay, and resolves the hit on the first target ID only. Subclasses change the timing
 * by overriding _InteractDelay. The condition's strength is worked out from the stat and the
 * caster's attack point at the moment of the hit.
 */
namespace Telreto.ProjectD.Framework.Models
{
    using Telreto.ObjectMapper;
    using Telreto.ProjectD.Framework.Controllers;
    using Telreto.ProjectD.Framework.Events;
    using Telreto.ProjectD.Framework.Managers;
    using Telreto.ProjectD.Framework.Types;
    using Telreto.ProjectD.Framework.Views;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;

    [Mappable]
    public class ConditionHitSkillStat
    {
        [MappingField("skill_damage", MappingFieldOption.Required)]
        public float SkillDamage;

        [MappingField("damage_scale", MappingFieldOption.Required)]
        public float DamageScale;

        [MappingField("condition_id", MappingFieldOption.Required)]
        public string ConditionID = string.Empty;

        [MappingField("condition_duration", MappingFieldOption.Required)]
        public float ConditionDuration;

        /// <summary>
        /// Base strength of the condition. Its sign also decides which way
        /// ConditionAffectValueScale pushes that strength.
        /// </summary>
        [MappingField("condition_affect_value", MappingFieldOption.Optional)]
        public float ConditionAffectValue;

        /// <summary>
        /// When nonzero, this scale times the caster's attack point is added to the strength.
        /// </summary>
        [MappingField("condition_affect_value_scale", MappingFieldOption.Optional)]
        public float ConditionAffectValueScale;

        /// <summary>
        /// When true, a landed hit also raises a skill-cancel event on the target, and
        /// _containCrowdControl reports true.
        /// </summary>
        [MappingField("is_skill_cancelable", MappingFieldOption.Optional)]
        public bool IsSkillCancelable;

        /// <summary>
        /// Knockback is applied only when this is above zero, pushing away from the caster's
        /// position.
        /// </summary>
        [MappingField("knock_back_range", MappingFieldOption.Optional)]
        public float KnockbackRange;
    }

    public class ConditionHitActionSkillModel : ActionSkillModel
    {
        //-----------------------------------------------------
        protected ConditionHitSkillStat _skillStat;

        //-----------------------------------------------------
        string _attackAnimationName = string.Empty;

        //-----------------------------------------------------
        public ConditionHitActionSkillModel() { }

        //-----------------------------------------------------
        public override bool IsInstantSkill => false;

        //-----------------------------------------------------
        protected override bool _containCrowdControl
        {
            get
            {
                // Before TryPrepare loads the stat there is nothing to report, so the property
                // returns false.
                if (this._skillStat == null) { return false; }
                return this._skillStat.IsSkillCancelable;
            }
        }

        //-----------------------------------------------------
        public override bool TryPrepare()
        {
            if (!this._TryGetSkillStat(out this._skillStat))
            {
                return false;
            }
            // Single target, skipping the caster's team; no area settings are made for this skill.
            this.SearchInfo.IsSingleTarget = true;
            this.SearchInfo.IsIgnoreEnemy = false;
            this.SearchInfo.IsIgnoreSameTeam = true;

            if (!this._TryGetSkillTypeData<string>("attack_animation_name", out this._attackAnimationName))
            {
                return false;
            }
            return base.TryPrepare();
        }

        //-----------------------------------------------------
        protected virtual float _InteractDelay => 0.65f;

        //-----------------------------------------------------
        protected override IEnumerator _OnPlayActionSkill(ActionSkillModel.ActionSkillPlayInfo playInfo)
        {
            var casterCharModel = playInfo.CharModel;
            var casterCharView = playInfo.CharView;
            var charMgr = playInfo.WorldStageControllable.CharacterManager;

            //-----------------------------------------------------
            // 캐스팅 애니메이션 및 이펙트 재생시작
            ObjectEventManager.RaiseEvent(new CreateActorEffectObjectEvent(this._skillStartingEffectID, casterCharModel.ObjectID));
            casterCharView.PlaySkillAnimation(this._attackAnimationName);

            yield return this._StartSkillEmphasis(playInfo, "face_angry");
            yield return this._EndSkillEmphasis(playInfo, 0.25f);
            yield return new WaitForSeconds(this._InteractDelay - 0.5f);

            //-----------------------------------------------------
            if (playInfo.TargetObjectIDs.Count > 0)
            {
                // Only the first target ID is struck. If its controller is missing, the coroutine
                // goes straight to the closing 0.5 s wait.
                var targetObjID = playInfo.TargetObjectIDs[0];
                CharacterController targetCtrl;
                if (charMgr.TryGetCtrl(targetObjID, out targetCtrl))
                {
                    var targetModel = targetCtrl.CharacterModel;
                    var condCtrl = targetCtrl.ConditionController;

                    // A dodge blocks both the damage and the condition.
                    if (!targetModel.IsDodgeSucceed())
                    {
                        //데미지 적용
                        var damageModel = new DamageModel(this._skillStat.SkillDamage, casterCharModel);
                        damageModel.SetAttackScale(this._skillStat.DamageScale);
                        damageModel.SetElementalType(this.ElementalType);

                        if (this._skillStat.KnockbackRange > 0f)
                        {
                            damageModel.SetKnockBack(casterCharModel.CurrentPosition, this._skillStat.KnockbackRange);
                        }

                        // Damage is applied before the condition is added.
                        this._ApplyDamageModel(casterCharModel, targetModel, damageModel);
                        
                        var affectValue = this._skillStat.ConditionAffectValue;
                        if (this._skillStat.ConditionAffectValueScale != 0f)
                        {
                            // Example: value 10, scale 0.2 and attack point 50 give 10 + 0.2 × 50
                            // × 1 = 20, while value -10 gives -10 - 10 = -20. A value of 0 counts
                            // as negative, so the scaled part is subtracted.
                            affectValue += this._skillStat.ConditionAffectValueScale * casterCharModel.AttackPoint * (this._skillStat.ConditionAffectValue > 0 ? 1.0f: -1.0f);
                        }

                        // Uses the strength computed above together with the stat's condition ID
                        // and duration.
                        condCtrl.AddCondition(casterCharModel, this.ActionSkillID, this._skillStat.ConditionID, this._skillStat.ConditionDuration, affectValue);

                        if (this._skillStat.IsSkillCancelable)
                        {
                            // Sent only after a landed hit, once the condition has been added.
                            ObjectEventManager.RaiseEvent(new ActionSkillCancelObjectEvent(targetModel.ObjectID, string.Empty));
                        }
                    }
                    else
                    {
                        ObjectEventManager.RaiseEvent(new ActorDodgedObjectEvent(targetModel));
                    }
                }
            }
            yield return new WaitForSeconds(0.5f); 
        }

        //-----------------------------------------------------
        public override void ChoiceAutoActionTarget(CharacterManager charManager, CharacterModel casterCharModel, out Vector3 groundPos, out List<string> targetObjIDs, out List<string> subTargetObjIDs)
        {
            // Requires the caster to already have a target actor. Its position becomes the ground
            // point and its ID the sole target, and no sub-targets are given.
            groundPos = casterCharModel.TargetActorModel.CurrentPosition;
            targetObjIDs = new List<string> { casterCharModel.TargetActorModel.ObjectID };
            subTargetObjIDs = null;
        }
    }
}
