/*
 * Defines a multi-hit slash on one target, plus the stat lists that give each hit's damage and
 * scale. The play coroutine resolves the target, plays the animation and emphasis, and shows the
 * cut effect once. It then strikes once per list entry, 0.1 s apart, and each hit gets its own
 * dodge roll.
 */
namespace Telreto.ProjectD.Framework.Models
{
    using Telreto.ObjectMapper;
    using Telreto.ProjectD.Framework.Controllers;
    using Telreto.ProjectD.Framework.Events;
    using Telreto.ProjectD.Framework.Managers;
    using Telreto.ProjectD.Framework.Views;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;

    [Mappable]
    public class ContinuousCutSkillStat
    {
        /// <summary>
        /// Entry i gives the base damage of hit i; the two lists may differ in length.
        /// </summary>
        [MappingField("skill_damages", MappingFieldOption.Required)]
        public List<float> SkillDamages = new List<float> { 0f, 0f, 0f, 0f, 0f };

        [MappingField("damage_scales", MappingFieldOption.Required)]
        public List<float> DamageScales = new List<float> { 0f, 0f, 0f, 0f, 0f };
    }

    public class ContinuousCutActionSkillModel : ActionSkillModel
    {
        //-----------------------------------------------------
        private ContinuousCutSkillStat _skillStat;

        //-----------------------------------------------------
        string _attackAnimationName = string.Empty;
        /// <summary>
        /// Shown once on the target before the hits, not once per hit.
        /// </summary>
        string _continuousCutEffectID = string.Empty;

        //-----------------------------------------------------
        float _damageInterval = 0.1f; // 데미지 시간 경과

        //-----------------------------------------------------
        public ContinuousCutActionSkillModel() { }

        //-----------------------------------------------------
        public override bool TryPrepare()
        {
            if (!this._TryGetSkillStat(out this._skillStat))
            {
                return false;
            }
            // Single target, skipping the caster's team.
            this.SearchInfo.IsSingleTarget = true;
            this.SearchInfo.IsIgnoreEnemy = false;
            this.SearchInfo.IsIgnoreSameTeam = true;

            if (!this._TryGetSkillTypeData<string>("attack_animation_name", out this._attackAnimationName))
            {
                return false;
            }

            if (!this._TryGetSkillTypeEffectID("target_multi_cut_effect_id", out this._continuousCutEffectID))
            {
                return false;       
            }
            return base.TryPrepare();
        }

        //-----------------------------------------------------
        protected override IEnumerator _OnPlayActionSkill(ActionSkillModel.ActionSkillPlayInfo playInfo)
        {
            var charManager = playInfo.WorldStageControllable.CharacterManager;

            if (playInfo.TargetObjectIDs.Count > 0)
            {
                CharacterController targetCtrl = null;
                if(charManager.TryGetCtrl(playInfo.TargetObjectIDs[0], out targetCtrl))
                {
                    // Rebinds the caster's target to the chosen ID so that the read below sees it.
                    playInfo.CharModel.BindTargetActorModel(targetCtrl.ActorModel, false);
                }
            }

            var charModel = playInfo.CharModel;
            var charView = playInfo.CharView;
            // If the target lookup fails, the previous target actor is used; a non-character or
            // missing target makes this null, and the skill then ends.
            var targetModel = charModel.TargetActorModel as CharacterModel;
            if (targetModel == null)
            {
                yield break;
            }

            //-----------------------------------------------------
            // 스킬 시작
            charView.PlaySkillAnimation(this._attackAnimationName);

            yield return this._StartSkillEmphasis(playInfo, "main_angry");
            yield return this._EndSkillEmphasis(playInfo, 0.25f);

            //--------------------------------------------------
            // 연속베기 이펙트
            ObjectEventManager.RaiseEvent(new CreateActorEffectObjectEvent(this._continuousCutEffectID, targetModel.ObjectID));

            var skillDamages = this._skillStat.SkillDamages;
            var damageScales = this._skillStat.DamageScales;
            
            // The hit count is the longer list's length, and the shorter list repeats its last
            // entry. Example: damages [10, 20, 30] with scales [1.0, 1.5] give the hits (10, 1.0),
            // (20, 1.5) and (30, 1.5). Both lists need at least one entry; if both are empty, no
            // hits happen.
            int maxAttackCount = Mathf.Max(skillDamages.Count, damageScales.Count);
            for (int i = 0; i < maxAttackCount; ++i)
            {
                float skillDamage = skillDamages[Mathf.Min(i, skillDamages.Count-1)];
                float damageScale = damageScales[Mathf.Min(i, damageScales.Count-1)];

                // Each hit rolls its own dodge, so some cuts can land while others miss.
                if (!targetModel.IsDodgeSucceed())
                {
                    // 데미지 적용
                    this._ApplyDamageModel(charModel, targetModel, skillDamage, damageScale);
                }
                else
                {
                    // 닷지
                    ObjectEventManager.RaiseEvent(new ActorDodgedObjectEvent(targetModel));
                }

                // 데미지 시간 경과
                yield return new WaitForSeconds(this._damageInterval);
            }
            // With five hits the loop takes 0.5 s, and then this short tail ends the skill.
            yield return new WaitForSeconds(0.05f);
        }

        //-----------------------------------------------------
        public override void ChoiceAutoActionTarget(CharacterManager charManager, CharacterModel casterCharModel, out Vector3 groundPos, out List<string> targetObjIDs, out List<string> subTargetObjIDs)
        {
            // Requires the caster to already have a target actor, which becomes both the ground
            // point and the sole target.
            groundPos = casterCharModel.TargetActorModel.CurrentPosition;
            targetObjIDs = new List<string> { casterCharModel.TargetActorModel.ObjectID };
            subTargetObjIDs = null;
        }
    }
}
