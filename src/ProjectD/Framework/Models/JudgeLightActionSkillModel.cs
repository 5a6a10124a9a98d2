/*
 * Strikes one enemy and then deals splash damage with knockback to other enemies around it.
 * JudgeLightSkillStat carries the main-hit and splash values. TryPrepare sets a single-target
 * circle of size 1 as the main search and a multi-target circle of SplashRadius as the sub search,
 * then reads the animation, the effect and the delay. A cast resolves the first target id,
 * animates, runs emphasis, marks the target with an effect, waits for affect_delay, and applies
 * the main hit unless the target dodges. After that it applies splash around the target's
 * position, leaving the main target out.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Telreto.ObjectMapper;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Framework.Views;

namespace Telreto.ProjectD.Framework.Models {
    [Mappable]
    public class JudgeLightSkillStat {
        [MappingField("skill_damage", MappingFieldOption.Required)]
        public float SkillDamage;
        [MappingField("damage_scale", MappingFieldOption.Required)]
        public float DamageScale;
        /// <summary>
        /// Optional, and becomes the sub search size in TryPrepare.
        /// </summary>
        [MappingField("splash_radius", MappingFieldOption.Optional)]
        public int SplashRadius;
        [MappingField("splash_skill_damage", MappingFieldOption.Required)]
        public float SplashSkillDamage;
        [MappingField("splash_damage_scale", MappingFieldOption.Required)]
        public float SplashDamageScale;
        /// <summary>
        /// Distance used by SetKnockBack, which pushes from the main target's position when splash
        /// damage is applied.
        /// </summary>
        [MappingField("knock_back_range", MappingFieldOption.Optional)]
        public float KnockbackRange;
    }

    // 1. 타겟을 중심으로 넓게 범위 피해.
    // 2. 범위 안에 있는 적에게 피해 입힘.
    public class JudgeLightActionSkillModel : ActionSkillModel {
        private JudgeLightSkillStat _skillStat = null;
        private string _castingAnimationName = string.Empty;
        private string _targetEffectID = string.Empty;
        /// <summary>
        /// The initializer's 0.5 only matters until TryPrepare reads "affect_delay". If that lookup
        /// fails, TryPrepare returns false.
        /// </summary>
        private float _affectDelay = 0.5f;

        public JudgeLightActionSkillModel() {
            
        }

        public override bool TryPrepare() {
            if (base._TryGetSkillStat<JudgeLightSkillStat>(out _skillStat) == false)
                return false;

            base.SearchInfo.IsSingleTarget = true;
            base.SearchInfo.IsIgnoreEnemy = false;
            base.SearchInfo.IsIgnoreSameTeam = true;
            
            base.SearchInfo.MainSearchSize = 1;
            base.SearchInfo.MainTargetType = ActionSkillTargetType.SINGLE;
            base.SearchInfo.MainAreaType = ActionSkillAreaType.CIRCLE;

            // This reads SplashRadius from the stat, so the stat lookup above has to run first.
            base.SearchInfo.SubSearchSize = _skillStat.SplashRadius;
            base.SearchInfo.SubTargetType = ActionSkillTargetType.MULTI;
            base.SearchInfo.SubAreaType = ActionSkillAreaType.CIRCLE;


            if (_TryGetSkillTypeData<string>("casting_animation_name", out _castingAnimationName) == false)
                return false;
            if (_TryGetSkillTypeEffectID("main_target_effect_id", out _targetEffectID) == false)
                return false;
            if (_TryGetSkillNumData("affect_delay", out _affectDelay) == false)
                return false;

            return base.TryPrepare();
        }

        /// <summary>
        /// Same targeting as the other single-target skills: the caster's bound target actor gives
        /// both the ground point and the single id.
        /// </summary>
        public override void ChoiceAutoActionTarget(CharacterManager charManager, CharacterModel casterCharModel, out Vector3 groundPos, out List<string> targetObjIDs, out List<string> subTargetObjIDs) {
            groundPos = casterCharModel.TargetActorModel.CurrentPosition;
            targetObjIDs = new List<string>() { casterCharModel.TargetActorModel.ObjectID };
            subTargetObjIDs = null;
        }

        protected override IEnumerator _OnPlayActionSkill(ActionSkillPlayInfo playInfo) {
            CharacterModel charModel = playInfo.CharModel;
            CharacterView charView = playInfo.CharView;
            CharacterManager charManager = playInfo.WorldStageControllable.CharacterManager;
            // The target is the first id in playInfo; with none, or one whose controller is gone,
            // the skill ends with no animation or effect.
            CharacterController targetCtrl;
            if (playInfo.TargetObjectIDs.Count <= 0 || charManager.TryGetCtrl(playInfo.TargetObjectIDs[0], out targetCtrl) == false)
                yield break;
            CharacterModel targetModel = targetCtrl.CharacterModel;

            // The animation starts only after a valid target is confirmed.
            charView.PlaySkillAnimation(_castingAnimationName);

            yield return _StartSkillEmphasis(playInfo, "main_angry");
            yield return _EndSkillEmphasis(playInfo, 0.25f);

            // 이펙트 후딜
            yield return TimeManager.Instance.WaitForTimeSpan(0.5f);

            // The effect goes on the target first, and affect_delay then separates it from the
            // damage. For example, a delay of 0.5 lands the hit half a second after the effect
            // appears.
            ObjectEventManager.RaiseEvent(new CreateActorEffectObjectEvent(_targetEffectID, targetModel.ObjectID));
            yield return TimeManager.Instance.WaitForTimeSpan(_affectDelay);
            // A successful dodge skips the main damage and raises a dodge event instead.
            if (targetModel.IsDodgeSucceed() == false) {
                _ApplyDamageModel(charModel, targetModel, _skillStat.SkillDamage, _skillStat.DamageScale);
            }
            else {
                ObjectEventManager.RaiseEvent(new ActorDodgedObjectEvent(targetModel));
            }

            // Splash is centred on where the target stands after the delay, and it runs whether or
            // not the main target dodged.
            _ApplySplashDamages(charManager, charModel, targetModel.CurrentPosition, targetModel.ObjectID);

            // 발동까지 준비 끝
            yield return new WaitForSeconds(0.05f);
        }

        private void _ApplySplashDamages(CharacterManager charManager, CharacterModel casterCharModel, Vector3 centerPosition, string exceptObjID) {
            // One DamageModel is built once and shared by every splash victim, carrying the splash
            // damage, scale, element and knockback.
            var dmgModel = new DamageModel(_skillStat.SplashSkillDamage, casterCharModel, false);
            dmgModel.SetElementalType(ElementalType);
            dmgModel.SetDamageType(DamageType.SkillDamage);
            dmgModel.SetAttackScale(_skillStat.SplashDamageScale);
            dmgModel.SetKnockBack(centerPosition, _skillStat.KnockbackRange);

            List<CharacterController> ctrls;
            // The false and true here take the places that LeapTaunt fills with IsIgnoreEnemy and
            // IsIgnoreSameTeam, matching the search settings. The ellipse sub-area is built from
            // the centre and the caster's position.
            if (charManager.TryFindSkillAreaControllers(casterCharModel.TeamID, false, true, SearchInfo.GetEllipseSubArea(centerPosition, casterCharModel.CurrentPosition), out ctrls) == true) {
                foreach (var ctrl in ctrls) {
                    CharacterModel enemyModel = ctrl.CharacterModel;
                    // The main target is skipped so it is not hit twice.
                    if (enemyModel.IsObjectID(exceptObjID) == true)
                        continue;

                    // Each splash victim rolls its own dodge.
                    if (enemyModel.IsDodgeSucceed() == false) {
                        _ApplyDamageModel(casterCharModel, enemyModel, dmgModel);
                    }
                    else {
                        ObjectEventManager.RaiseEvent(new ActorDodgedObjectEvent(enemyModel));
                    }
                }
            }
        }
    }
}
