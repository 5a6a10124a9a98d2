/*
 * Throws one bomb whose kind is drawn at random when the skill plays: a normal heal, a huge heal
 * or a damage bomb. _OnPlayActionSkill stores the selected position and the caster, plays the
 * throw animation and picks _selectedRandomIndex from the configured probabilities.
 * _OnProjectileCallback then launches the matching projectile toward the selected position.
 * PositionRangeMatch shows the matching effect and applies the chosen outcome to each character
 * found. All three read the same index, so it must be chosen before the callback and the landing;
 * an index of -1 means no bomb.
 */
using System.Collections;
using System.Collections.Generic;

using Telreto.ObjectMapper;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Interfaces;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Framework.Views;

using UnityEngine;

namespace Telreto.ProjectD.Framework.Models
{
    /// <summary>
    /// Mapped values. The heal and damage fields are marked Required and the condition fields
    /// Optional; the condition fields are used only by the damage bomb.
    /// </summary>
    [Mappable]
    public class RandomGoblinBombSkillStat 
    {
        [MappingField("heal_point", MappingFieldOption.Required)]
        public float    HealPoint;              // 스킬 설정 값 1
        [MappingField("heal_scale", MappingFieldOption.Required)]
        public float    HealScale;              // 스킬 설정 값 2
        [MappingField("huge_heal_point", MappingFieldOption.Required)]
        public float    HugeHealPoint;          // 스킬 설정 값 1
        [MappingField("huge_heal_scale", MappingFieldOption.Required)]
        public float    HugeHealScale;          // 스킬 설정 값 2
        [MappingField("skill_damage", MappingFieldOption.Required)]
        public float    SkillDamage;
        [MappingField("damage_scale", MappingFieldOption.Required)]
        public float    DamageScale;
        [MappingField("condition_duration", MappingFieldOption.Optional)]
        public float    ConditionDuration;
        [MappingField("condition_affect_value", MappingFieldOption.Optional)]
        public float    ConditionAffectValue;
        [MappingField("condition_affect_scale", MappingFieldOption.Optional)]
        public float    ConditionAffectScale;
        /// <summary>
        /// Compared against Random.value in _Apply. Random.value lies in [0, 1], so a probability
        /// of 1 always adds the condition.
        /// </summary>
        [MappingField("condition_affect_probability", MappingFieldOption.Optional)]
        public float    ConditionAffectProb;
        [MappingField("condition_id", MappingFieldOption.Optional)]
        public string   ConditionID = string.Empty;
    }

    public class RandomGoblinActionSkillModel : ActionSkillModel, IPositionRangeMatchable
    {
        public RandomGoblinActionSkillModel()
        {
        
        }

        public override bool IsInstantSkill 
        { get { return false; } }

        /// <summary>
        /// Fails at the first missing stat, animation name, effect ID, projectile ID or probability
        /// array, before base.TryPrepare is reached.
        /// </summary>
        public override bool TryPrepare()
        {
            if (false == this._TryGetSkillStat(out this._skillStat))
            {
                return false;
            }
                        
            // Neither enemies nor the same team are ignored. PositionRangeMatch passes these same
            // two flags to its area search.
            this.SearchInfo.IsSingleTarget = false;
            this.SearchInfo.IsIgnoreEnemy = false;
            this.SearchInfo.IsIgnoreSameTeam = false;
            this.SearchInfo.IsIgnoreSelf = false;
            this.SearchInfo.IsTargetOwnSelf = false;

            // The size-3 circle shapes the ellipse that PositionRangeMatch searches around the
            // landing point.
            this.SearchInfo.MainSearchSize = 3;
            this.SearchInfo.MainTargetType = ActionSkillTargetType.MULTI;
            this.SearchInfo.MainAreaType = ActionSkillAreaType.CIRCLE;

            if (false == this._TryGetSkillTypeData<string>("bomb_throw_animation_name", out this._bombThrowAnimationName))
            {
                return false;
            }

            if (false == this._TryGetSkillTypeEffectID("normal_heal_bomb_effect_id", out this._normalHealBombEffectID))
            {
                return false;
            }

            if (false == this._TryGetSkillTypeEffectID("huge_heal_bomb_effect_id", out this._hugeHealBombEffectID))
            {
                return false;
            }
            
            if (false == this._TryGetSkillTypeEffectID("damage_bomb_effect_id", out this._damageBombEffectID))
            {
                return false;
            }

            if (false == this._TryGetSkillTypeData<string>("normal_heal_bomb_projectile", out this._normalHealBombProjectile))
            {
                return false;
            }

            if (false == this._TryGetSkillTypeData<string>("huge_heal_bomb_projectile", out this._hugeHealBombProjectile))
            {
                return false;
            }

            if (false == this._TryGetSkillTypeData<string>("damage_bomb_projectile", out this._damageBombProjectile))
            {
                return false;
            }

            // One probability per bomb kind, in index order normal heal, huge heal, damage;
            // _SelectRandomIndex sums them in that order.
            if (false == this._TryGetSkillTypeData<float[]>("affect_probability", out this._affectProbability))
            {
                return false;
            }

            return base.TryPrepare();
        }

        /// <summary>
        /// Records the selected position and the caster for the later callbacks, turns the caster
        /// toward the position and picks the bomb kind. All of this happens before the emphasis and
        /// the 0.65 wait.
        /// </summary>
        protected override IEnumerator _OnPlayActionSkill(ActionSkillPlayInfo playInfo)
        {
            this._selectedPosition = playInfo.SelectedPosition;
            this._casterCharModel = playInfo.CharModel;

            CharacterView charView = playInfo.CharView;

            // The view is synced right after the model's facing changes, so the throw animation
            // plays facing the selected position.
            this._casterCharModel.ChangeFrontDirectionForTargetPosition(playInfo.SelectedPosition);
            charView.SyncFrontDirection();

            charView.PlaySkillAnimation(this._bombThrowAnimationName);

            ObjectEventManager.RaiseEvent(new CreateActorEffectObjectEvent(this._skillStartingEffectID, 
                                                                           this._CharModel.ObjectID));

            this._SelectRandomIndex();

            yield return this._StartSkillEmphasis(playInfo, HexMonsterEmphasisType.main_happy);
            yield return this._EndSkillEmphasis(playInfo, 0.15f);

            yield return new WaitForSeconds(0.65f);
        }

        /// <summary>
        /// Launches one projectile for the chosen bomb kind. It returns early when no projectile
        /// IDs are configured, although the ID it sends comes from the skill type data. An index
        /// outside 0 to 2, including -1, launches nothing.
        /// </summary>
        protected override void _OnProjectileCallback(int projectileIdx)
        {
            if (this._ProjectileIDs.Count <= 0)
            {
                return;
            }

            // The hex distance from caster to target becomes the arc's maximum height, so a throw
            // 4 cells away peaks at a height of 4.
            int distance = this._CharModel.CurrentCoord.Distance(new HexCoord2(this._selectedPosition));
            string projectileID = string.Empty;

            switch (this._selectedRandomIndex)
            {
                case 0: 
                    projectileID = this._normalHealBombProjectile;
                    break;

                case 1:
                    projectileID = this._hugeHealBombProjectile;
                    break;

                case 2:
                    projectileID = this._damageBombProjectile;
                    break;

                default:
                    return;
            }

            // 투사체 데이터를 만들어요~
            ProjectileProto projectileProto = new ProjectileProto();
            projectileProto.ProjectileID = projectileID;
            projectileProto.MovingSpeed = 5f;
            projectileProto.IsOnGuide = false;
            projectileProto.MaxHeight = distance;
            projectileProto.LocalHeightEasingType = EasingType.CircEaseOut;

            // The prototype is sent with this object, the caster and the selected position as the
            // target.
            ObjectEventManager.RaiseEvent(new CreateProjectileObjectEvent(projectileProto,
                                                                          this, 
                                                                          this._CharModel,
                                                                          this._selectedPosition));
        }

        /// <summary>
        /// Handles the landed bomb. It picks the effect for the chosen kind and returns MISS with
        /// no effect for any other index. It shows the effect, then searches an ellipse built with
        /// finalPosition as both arguments, and calls _Apply on each controller found.
        /// </summary>
        public InteractionResultType PositionRangeMatch(IWorldStageControllable worldStageControllable,
                                                        Vector3 initialPosition,
                                                        Vector3 finalPosition,
                                                        string projectileObjectID)
        {
            // Projectile 이 바닥에 닿으면 CharacterModel 을 찾아 데미지를 처리한다.
            CharacterManager            charMgr = worldStageControllable.CharacterManager;
            List<CharacterController>   foundTargetCtrls = new List<CharacterController>();

            string effectPrefabID = string.Empty;

            switch (this._selectedRandomIndex)
            {
                case 0: 
                    effectPrefabID = this._normalHealBombEffectID;
                    break;

                case 1:
                    effectPrefabID = this._hugeHealBombEffectID;
                    break;

                case 2:
                    effectPrefabID = this._damageBombEffectID;
                    break;

                default:
                    return InteractionResultType.MISS;
            }

            // The effect is placed at _selectedPosition, while the area search below uses
            // finalPosition.
            ObjectEventManager.RaiseEvent(new CreateEffectObjectEvent(effectPrefabID, 
                                                                      this._selectedPosition));

            if (false == charMgr.TryFindSkillAreaControllers(this._casterCharModel.TeamID,
                                                             this.SearchInfo.IsIgnoreEnemy,
                                                             this.SearchInfo.IsIgnoreSameTeam, 
                                                             this.SearchInfo.GetEllipseMainArea(finalPosition, finalPosition),
                                                             out foundTargetCtrls))
            {
                return InteractionResultType.MISS;
            }

            foreach (CharacterController foundTargetCtrl in foundTargetCtrls)
            {
                this._Apply(foundTargetCtrl);
            }

            return InteractionResultType.HIT;
        }

        /// <summary>
        /// Picks a bomb kind by walking the running total of the probabilities. With [0.5, 0.3,
        /// 0.2] and a roll of 0.65, the sums are 0.5 and then 0.8, so index 1 (huge heal) is
        /// chosen. The index resets to -1 first and stays -1 when the array is null or empty, or
        /// when the roll exceeds the total, such as 0.9 against [0.4, 0.4].
        /// </summary>
        private void _SelectRandomIndex()
        {
            this._selectedRandomIndex = -1;

            if (null == this._affectProbability ||
                this._affectProbability.Length <= 0)
            {
                return;
            }

            float randomValue = Random.value;
            float basePersent = 0;
            for (int i = 0; i < this._affectProbability.Length; i++)
            {
                basePersent += this._affectProbability[i];
                if (randomValue <= basePersent)
                {
                    this._selectedRandomIndex = i;
                    return;
                }
            }
        }

        /// <summary>
        /// Applies the chosen outcome to one character. The two heal cases skip the dodge roll and
        /// apply to every controller the search returned.
        /// </summary>
        private void _Apply(CharacterController targetCtrl)
        {
            InGameCharConditionController condCtrl = targetCtrl.ConditionController;

            switch (this._selectedRandomIndex)
            {
                case 0:
                    // 즉시 회복 스킬
                    float healValue = this._skillStat.HealPoint + 
                                      (this._skillStat.HealScale * this._casterCharModel.MindPoint);
                    targetCtrl.CharacterModel.RecoverHp(healValue,
                                                        RecoveryType.SkillRecovery);
                    break;

                case 1:
                    // 즉시 회복 스킬
                    float hugeHealValue = this._skillStat.HugeHealPoint + 
                                          (this._skillStat.HugeHealScale * this._casterCharModel.MindPoint);
                    // Same formula as the normal heal, using the huge heal values.
                    targetCtrl.CharacterModel.RecoverHp(hugeHealValue,
                                                        RecoveryType.SkillRecovery);
                    break;

                case 2:
                    // 강공격 스킬
                    if (false == targetCtrl.CharacterModel.IsDodgeSucceed())
                    {
                        // A new DamageModel is built for each target that fails its dodge, with
                        // true as the extra constructor argument.
                        DamageModel damageModel = new DamageModel(this._skillStat.SkillDamage, 
                                                                 this._casterCharModel, 
                                                                 true);

                        damageModel.SetDamageType(DamageType.SkillDamage);

                        damageModel.SetAttackScale(this._skillStat.DamageScale);
                        damageModel.SetElementalType(this.ElementalType);

                        this._ApplyDamageModel(this._casterCharModel, targetCtrl.CharacterModel, damageModel);

                        // The condition is rolled only after the damage lands; a probability of 0
                        // adds it only when Random.value is exactly 0.
                        if (UnityEngine.Random.value <= this._skillStat.ConditionAffectProb)
                        {
                            // Affect value = ConditionAffectValue + ConditionAffectScale ×
                            // _CharModel.AttackPoint; for example 10 + 0.2 × 50 = 20.
                            float affectValue = this._skillStat.ConditionAffectValue +
                                                (this._skillStat.ConditionAffectScale * this._CharModel.AttackPoint);

                            condCtrl.AddCondition(this._CharModel,
                                                  this.ActionSkillID,
                                                  this._skillStat.ConditionID,
                                                  this._skillStat.ConditionDuration,
                                                  affectValue,
                                                  true, 1f);
                        }
                    }
                    else
                    {
                        // A successful dodge skips both the damage and the condition roll.
                        ObjectEventManager.RaiseEvent(new ActorDodgedObjectEvent(targetCtrl.CharacterModel));
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Aims at the caster's current target actor for both the ground position and the single
        /// target ID; a null TargetActorModel makes this throw NullReferenceException.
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
        // 읽기 전용 인스턴스 변수 들
        protected RandomGoblinBombSkillStat      _skillStat = null;

        // 에디트 전용 인스턴스 변수 들
        private Vector3                         _selectedPosition;
        /// <summary>
        /// Set on every play and read when the bomb lands, both for the caster's team in the search
        /// and for the heal and damage formulas.
        /// </summary>
        private CharacterModel                  _casterCharModel = null;
        /// <summary>
        /// Bomb kind chosen for the current throw, from 0 to 2; -1 means none was chosen.
        /// </summary>
        private int                             _selectedRandomIndex = -1;

        // 아래는 스킬별 하드코딩으로 리팩토링이 불가한 상태 그대로 남겨질 것들
        private float[]                         _affectProbability = new float[0];
        /// <summary>
        /// Animation played when the throw starts.
        /// </summary>
        private string                          _bombThrowAnimationName = string.Empty;
        private string                          _normalHealBombEffectID = string.Empty;
        private string                          _hugeHealBombEffectID = string.Empty;
        private string                          _damageBombEffectID = string.Empty;
        private string                          _normalHealBombProjectile = string.Empty;
        private string                          _hugeHealBombProjectile = string.Empty;
        private string                          _damageBombProjectile = string.Empty;
    }
}
