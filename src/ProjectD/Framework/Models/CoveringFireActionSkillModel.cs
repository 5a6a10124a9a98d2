/*
 * Defines a ranged skill that fires at up to MaxTarget targets in turn, nearest first, together
 * with its stat. The play coroutine builds and sorts _targetList and steps _shootCount through it
 * while the shot animations run. Damage is dealt in _OnProjectileCallback, not in the coroutine,
 * and it hits _targetList[_shootCount], the target of the shot in progress. Because the two
 * methods share those fields, the count is raised only after each shot's wait.
 * ChoiceAutoActionTarget widens the caster's current target to everyone found in the circle around
 * it.
 */
namespace Telreto.ProjectD.Framework.Models
{
    using Telreto.ObjectMapper;
    using Telreto.ProjectD.Framework.Events;
    using Telreto.ProjectD.Framework.Controllers;
    using Telreto.ProjectD.Framework.Types;
    using Telreto.ProjectD.Framework.Views;
    using Telreto.ProjectD.Framework.Managers;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using System;

    [Mappable]
    public class CoveringFireSkillStat
    {
        [MappingField("damage_scale", MappingFieldOption.Required)]
        public float DamageScale;

        /// <summary>
        /// Caps the number of shots per play; targets beyond this count are never fired on.
        /// </summary>
        [MappingField("max_target", MappingFieldOption.Required)]
        public int MaxTarget = 3;

        [MappingField("skill_damage", MappingFieldOption.Required)]
        public float SkillDamage = 150f;
    }

    public class CoveringFireActionSkillModel : ActionSkillModel
    {
        //-----------------------------------------------------
        protected CoveringFireSkillStat _skillStat;

        //-----------------------------------------------------
        string _firstTargetShotAnimation = string.Empty;
        string _otherTargetShotAnimation = string.Empty;
        string _casterBodyEffectID = string.Empty;

        //-----------------------------------------------------
        int _shootCount;
        /// <summary>
        /// Rebuilt on each play from the target IDs that resolve to controllers, and read by the
        /// projectile callback.
        /// </summary>
        List<CharacterModel> _targetList = new List<CharacterModel>();

        //-----------------------------------------------------
        public CoveringFireActionSkillModel() { }

        //-----------------------------------------------------
        public override bool IsInstantSkill => false;

        //-----------------------------------------------------
        public override bool TryPrepare()
        {
            if (!this._TryGetSkillStat(out this._skillStat))
            {
                return false;
            }
            this.SearchInfo.IsSingleTarget = false;
            this.SearchInfo.IsIgnoreEnemy = false;
            this.SearchInfo.IsIgnoreSameTeam = true;
            // A fixed circle of size 3, used by ChoiceAutoActionTarget around the chosen target.
            this.SearchInfo.MainSearchSize = 3;
            this.SearchInfo.MainAreaType = ActionSkillAreaType.CIRCLE;
            this.SearchInfo.MainTargetType = ActionSkillTargetType.MULTI;

            if (!this._TryGetSkillTypeData<string>("first_shot_animation_name", out this._firstTargetShotAnimation))
            {
                return false;
            }

            if (!this._TryGetSkillTypeData<string>("additional_shot_animation_name", out this._otherTargetShotAnimation))
            {
                return false;
            }

            if (!this._TryGetSkillTypeEffectID("caster_during_fire_effect_id", out this._casterBodyEffectID))
            {
                return false;
            }

            return base.TryPrepare();
        }

        //-----------------------------------------------------
        protected override IEnumerator _OnPlayActionSkill(ActionSkillModel.ActionSkillPlayInfo playInfo)
        {
            var casterCharModel = playInfo.CharModel;
            var casterCharView = playInfo.CharView;
            var charMgr = playInfo.WorldStageControllable.CharacterManager;

            //-----------------------------------------------------
            // 공격 1타 시작
            ObjectEventManager.RaiseEvent(new CreateActorEffectObjectEvent(this._skillStartingEffectID, casterCharModel.ObjectID, 5f));

            // Target IDs that have no controller are dropped.
            this._targetList.Clear();
            foreach (var targetObjID in playInfo.TargetObjectIDs)
            {
                CharacterController targetCtrl;
                if (charMgr.TryGetCtrl(targetObjID, out targetCtrl))
                {
                    this._targetList.Add(targetCtrl.CharacterModel);
                }
            }
            // Sorted by ascending distance to the caster at play time, so the nearest target gets
            // the first shot.
            this._targetList.Sort((aModel, bModel)=>{
                var aDist = Vector3.Distance(casterCharModel.CurrentPosition, aModel.CurrentPosition);
                var bDist = Vector3.Distance(casterCharModel.CurrentPosition, bModel.CurrentPosition);
                return aDist.CompareTo(bDist);
            });

            this._shootCount = 0;

            float mainAniDuration = 0f;
            float subAniDuration = 0f;
            // A missing animation length falls back to 1 s.
            if (!casterCharView.TryGetAnimationDuration(this._firstTargetShotAnimation, out mainAniDuration))
            {
                mainAniDuration = 1f;
            }

            if (!casterCharView.TryGetAnimationDuration(this._otherTargetShotAnimation, out subAniDuration))
            {
                subAniDuration = 1f;
            }
            // Example: a 1.2 s first shot, 0.8 s later shots, five targets and MaxTarget 3 give
            // 1.2 + 0.8 × 3 = 3.6 s for the caster's body effect.
            float effectDuration = mainAniDuration + subAniDuration * Mathf.Min(this._skillStat.MaxTarget, this._targetList.Count);

            ObjectEventManager.RaiseEvent(new CreateActorEffectObjectEvent(this._casterBodyEffectID, casterCharModel.ObjectID, effectDuration));

            foreach (var targetModel in this._targetList)
            {
                // Stops once MaxTarget shots are done; with fewer targets the loop simply ends.
                if (this._skillStat.MaxTarget <= this._shootCount)
                {
                    break;
                }

                // The caster turns to face each target before that target's shot animation.
                casterCharModel.ChangeFrontDirectionForTargetPosition(targetModel.CurrentPosition);
                casterCharView.SyncFrontDirection();

                if (this._shootCount == 0)
                {
                    casterCharView.PlaySkillAnimation(this._firstTargetShotAnimation);
                    yield return this._StartSkillEmphasis(playInfo, "main_happy");
                    yield return this._EndSkillEmphasis(playInfo, 0.15f);
                    // The first shot waits its animation length minus 0.35 s after the 0.15 s
                    // emphasis end. Later shots wait their full animation length.
                    yield return new WaitForSeconds(mainAniDuration - 0.35f);
                }
                else
                {
                    casterCharView.PlaySkillAnimation(this._otherTargetShotAnimation);
                    yield return new WaitForSeconds(subAniDuration);
                }

                // Raised only after the wait, so callbacks during a shot's animation still see
                // that shot's index.
                this._shootCount++;
            }
        }

        //-----------------------------------------------------
        // 데미지 적용은 이쪽에서
        protected override void _OnProjectileCallback(int projectileIdx)
        {
            // Callbacks that arrive after the list runs out do nothing.
            if (this._targetList.Count <= this._shootCount)
            {
                return;
            }

            var targetModel = this._targetList[this._shootCount];
            // Each call deals one hit from the caster to the current target.
            this._ApplyDamageModel(this._CharModel, targetModel, this._skillStat.SkillDamage, this._skillStat.DamageScale);
        }

        //-----------------------------------------------------
        public override void ChoiceAutoActionTarget(CharacterManager charManager, CharacterModel casterCharModel, out Vector3 groundPos, out List<string> targetObjIDs, out List<string> subTargetObjIDs)
        {
            groundPos = casterCharModel.TargetActorModel.CurrentPosition;
            targetObjIDs = new List<string> { casterCharModel.TargetActorModel.ObjectID };
            subTargetObjIDs = null;
            List<CharacterController> totalEnemyCtrls = null;
            // If the lookup around the target's position succeeds, its results replace the single
            // target. On failure, only the caster's target remains.
            if (charManager.TryFindSkillAreaControllers(this._CharModel.TeamID, this.SearchInfo.IsIgnoreEnemy, this.SearchInfo.IsIgnoreSameTeam, this.SearchInfo.GetEllipseMainArea(groundPos, groundPos), out totalEnemyCtrls))
            {
                targetObjIDs.Clear();
                foreach (var ctrl in totalEnemyCtrls)
                {
                    targetObjIDs.Add(ctrl.CharacterModel.ObjectID);
                }
            }
        }
    }

}
