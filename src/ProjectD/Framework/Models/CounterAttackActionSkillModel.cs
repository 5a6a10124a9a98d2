/*
 * Defines a self-cast guard-then-counter skill and its stat. While guarding, the caster is immune
 * to conditions and knockback, stops moving and takes reduced damage for a set time. When the
 * guard ends, the skill gathers enemies in a hex sector in front of the caster and hits each one
 * with a single shared damage model and a condition. The immunity set at the start is reset only
 * after the final wait, so it covers the guard, the counter and the tail. _TryGetTargetEnemies
 * turns the caster's facing and StunGridRange into the sector it checks.
 */
namespace Telreto.ProjectD.Framework.Models
{
    using Telreto.ObjectMapper;
    using Telreto.ProjectD.Framework.Configs;
    using Telreto.ProjectD.Framework.Controllers;
    using Telreto.ProjectD.Framework.Events;
    using Telreto.ProjectD.Framework.Managers;
    using Telreto.ProjectD.Framework.States;
    using Telreto.ProjectD.Framework.Types;
    using Telreto.ProjectD.Framework.Views;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;

    [Mappable]
    public class CounterAttackSkillStat
    {
        /// <summary>
        /// Passed straight to the damage controller for the guard, and set back to 0 when the guard
        /// ends.
        /// </summary>
        [MappingField("damage_reduce_rate", MappingFieldOption.Required)]
        public float DamageReduceRate;

        /// <summary>
        /// Length in seconds of the guard's wait.
        /// </summary>
        [MappingField("damage_reduce_duration", MappingFieldOption.Required)]
        public float DamageReduceDuration;

        [MappingField("skill_damage", MappingFieldOption.Required)]
        public float SkillDamage;

        [MappingField("damage_scale", MappingFieldOption.Required)]
        public float DamageScale;

        /// <summary>
        /// Knockback is always set on the counter, even when this is 0, pushing away from the
        /// caster's position.
        /// </summary>
        [MappingField("knock_back_range", MappingFieldOption.Optional)]
        public float KnockbackRange;

        /// <summary>
        /// Duration of the condition put on each enemy that does not dodge.
        /// </summary>
        [MappingField("condition_duration", MappingFieldOption.Required)]
        public float ConditionDuration;

        /// <summary>
        /// Outer hex radius of the sector searched for enemies; the inner radius is 0.
        /// </summary>
        [MappingField("stun_grid_range", MappingFieldOption.Required)]
        public int StunGridRange;
    }

    public class CounterAttackActionSkillModel : ActionSkillModel
    {
        //-----------------------------------------------------
        private CounterAttackSkillStat _skillStat;

        //-----------------------------------------------------
        string _defencingAnimation = string.Empty;
        string _counterAttackAnimationName = string.Empty;
        string _counterAttackConditionID = string.Empty;
        string _counterAttackShieldEffectID = string.Empty;

        //-----------------------------------------------------
        public CounterAttackActionSkillModel() { }

        //-----------------------------------------------------
        public override bool IsInstantSkill => true;

        //-----------------------------------------------------
        public override bool TryPrepare()
        {
            if (!this._TryGetSkillStat(out this._skillStat))
            {
                return false;
            }

            // The skill targets its own caster, and the caster is not ignored by the search.
            this.SearchInfo.IsTargetOwnSelf = true;

            this.SearchInfo.IsIgnoreSelf = false;

            if (!this._TryGetSkillTypeData<string>("defencing_animation_name", out this._defencingAnimation))
            {
                return false;
            }

            if (!this._TryGetSkillTypeData<string>("counter_attack_animation_name", out this._counterAttackAnimationName))
            {
                return false;
            }

            if (!this._TryGetSkillTypeData<string>("counter_attack_condition_id", out this._counterAttackConditionID))
            {
                return false;
            }

            if (!this._TryGetSkillTypeEffectID("counter_attack_shield_effect_id", out this._counterAttackShieldEffectID))
            {
                return false;
            }

            return base.TryPrepare();
        }

        //-----------------------------------------------------
        protected override IEnumerator _OnPlayActionSkill(ActionSkillModel.ActionSkillPlayInfo playInfo)
        {
            var charModel = playInfo.CharModel;
            var charView = playInfo.CharView;
            var charMgr = playInfo.WorldStageControllable.CharacterManager;
            var mover = playInfo.Mover;

            //-----------------------------------------------------
            CharacterController charCtrl;
            // Without the caster's controller there is no immunity, guard or counter.
            if (!charMgr.TryGetCtrl(charModel.ObjectID, out charCtrl))
            {
                yield break;
            }
            // Set before the caster stops and guards, and cleared only by ResetImmuneType at the
            // very end.
            charCtrl.SetTemporaryImmueType(ImmuneType.BanConditionAndKnockback);
            mover.StopMoving();

            //-----------------------------------------------------
            var charDamageCtrl = charCtrl.DamageController;
            charDamageCtrl.SetReduceDamageRate(this._skillStat.DamageReduceRate);

            charView.PlayConditionAnimation(this._defencingAnimation, true);
            yield return new WaitForSeconds(this._skillStat.DamageReduceDuration);  // 데미지경감이 효력을 발휘하는 시간

            // Damage reduction ends here, before the counter animation, so the caster takes full
            // damage again during the counter.
            charDamageCtrl.SetReduceDamageRate(0f);

            //-----------------------------------------------------
            var areaEnemiesList = new List<CharacterController>();
            // Enemies are gathered once, when the guard ends, not when the counter strikes after
            // the emphasis. A failed sector lookup falls back to an empty list.
            if (!this._TryGetTargetEnemies(charMgr, charModel, out areaEnemiesList))
            {
                areaEnemiesList = new List<CharacterController>();
            }
            // One DamageModel is built here and reused for every enemy hit below.
            var damageModel = new DamageModel(this._skillStat.SkillDamage, charModel);
            damageModel.SetAttackScale(this._skillStat.DamageScale);
            damageModel.SetDamageType(DamageType.SkillDamage);
            damageModel.SetKnockBack(charModel.CurrentPosition, this._skillStat.KnockbackRange);

            charView.PlaySkillAnimation(this._counterAttackAnimationName);
            yield return this._StartSkillEmphasis(playInfo, "main_angry");
            yield return this._EndSkillEmphasis(playInfo, 0.45f);
   
            // The shield effect shows on the caster once, after the emphasis, whether or not any
            // enemies were found.
            ObjectEventManager.RaiseEvent(new CreateActorEffectObjectEvent(this._counterAttackShieldEffectID, charModel.ObjectID));
            foreach (var enemy in areaEnemiesList)
            {
                // Each enemy rolls its own dodge. An enemy that dodges gets neither the damage nor
                // the condition.
                if (!enemy.CharacterModel.IsDodgeSucceed())
                {
                    this._ApplyDamageModel(charModel, enemy.CharacterModel, damageModel);
                    enemy.ConditionController.AddCondition(charModel, this.ActionSkillID, this._counterAttackConditionID, this._skillStat.ConditionDuration);
                }
                else
                {
                    ObjectEventManager.RaiseEvent(new ActorDodgedObjectEvent(enemy.CharacterModel));
                }
            }

            yield return new WaitForSeconds(0.35f);
            // Immunity is lifted 0.35 s after the last hit.
            charCtrl.ResetImmuneType();
        }

        //-----------------------------------------------------
        protected bool _TryGetTargetEnemies(CharacterManager charMgr, CharacterModel casterModel, out List<CharacterController> outCtrls)
        {
            var hexMapMgr = charMgr.WorldStageControllable.MapManager;
            var targetCRWCtrls = new List<CharacterController>();
            var actorCtrlList = charMgr.TotalActorControllers;
            // True when the caster faces positive x; passed to the map manager as the sector's
            // side.
            var isLeft = casterModel.FrontDirection.x > 0;
            List<HexCoord2> coordList;
            // On failure this returns null with false, and the caller replaces that with an empty
            // list.
            if (!hexMapMgr.TryGetSectorCoords(casterModel.CurrentCoord, isLeft, 0, this._skillStat.StunGridRange, StaticSingleton<AppConfig>.Instance.ApproachableSectorAngle, out coordList))
            {
                outCtrls = null;
                return false;
            }

            foreach (var actorCtrl in actorCtrlList)
            {
                var charCtrl = actorCtrl as CharacterController;
                // Actors on the caster's team, resting actors and actors outside the sector are
                // all skipped.
                if (casterModel.IsTeamID(actorCtrl.ActorModel.TeamID))
                {
                    continue;
                }

                if (actorCtrl.ActorModel.IsInStateIDs(ActorState.RESTING))
                {
                    continue;
                }

                if (!coordList.Contains(charCtrl.CharacterModel.CurrentCoord))
                {
                    continue;
                }

                targetCRWCtrls.Add(actorCtrl as CharacterController);
            }

            outCtrls = targetCRWCtrls;
            // Returns true even when no enemy matched.
            return true;
        }
    }
}
