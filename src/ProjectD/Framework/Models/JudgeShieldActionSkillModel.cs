/*
 * Bashes one target with a shield and then spreads damage, a condition and a skill cancel to
 * enemies in a directional area around it. JudgeShieldSkillStat supplies the main damage, the
 * splash damage and the condition duration. TryPrepare sets the sub search to a multi-target
 * DIRECTIVITY area of size _splashAreaSize and reads the animation, the condition id and the
 * effect id. A cast binds the caster to the target, plays the effects, animation and emphasis, and
 * then resolves the hit. Everything after the bash depends on the main target not dodging: a dodge
 * means no damage, no condition and no splash.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Telreto.ObjectMapper;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Framework.Views;
using UnityEngine;

namespace Telreto.ProjectD.Framework.Models {
    [Mappable]
    public class JudgeShieldSkillStat {
        [MappingField("skill_damage", MappingFieldOption.Required)]
        public float SkillDamage;
        [MappingField("damage_scale", MappingFieldOption.Required)]
        public float DamageScale;
        [MappingField("splash_skill_damage", MappingFieldOption.Required)]
        public float SplashSkillDamage;
        [MappingField("splash_damage_scale", MappingFieldOption.Required)]
        public float SplashDamageScale;
        [MappingField("condition_duration", MappingFieldOption.Required)]
        public float ConditionDuration;
    }

    public class JudgeShieldActionSkillModel : ActionSkillModel {
        private JudgeShieldSkillStat _skillStat = null;
        private string _shieldAttackAnimationName = string.Empty;
        private string _areaTargetConditionID = string.Empty;
        private string _shieldEffectID = string.Empty;
        /// <summary>
        /// Fixed at 3 and not read from skill data; it becomes the sub search size.
        /// </summary>
        private int _splashAreaSize = 3;

        public JudgeShieldActionSkillModel() {
        }

        public override bool TryPrepare() {
            // The stat type is inferred from the out field, so this loads a JudgeShieldSkillStat.
            if (_TryGetSkillStat(out _skillStat) == false)
                return false;

            base.SearchInfo.IsSingleTarget = true;
            base.SearchInfo.IsIgnoreEnemy = false;
            base.SearchInfo.IsIgnoreSameTeam = true;

            base.SearchInfo.SubSearchSize = _splashAreaSize;
            base.SearchInfo.SubTargetType = ActionSkillTargetType.MULTI;
            base.SearchInfo.SubAreaType = ActionSkillAreaType.DIRECTIVITY;

            if (_TryGetSkillTypeData<string>("shield_attack_animation_name", out _shieldAttackAnimationName) == false)
                return false;
            if (_TryGetSkillTypeData<string>("area_target_condition_id", out _areaTargetConditionID) == false)
                return false;
            if (_TryGetSkillTypeEffectID("shield_effect_id", out _shieldEffectID) == false)
                return false;

            return base.TryPrepare();
        }

        protected override IEnumerator _OnPlayActionSkill(ActionSkillPlayInfo playInfo) {
            CharacterModel charModel = playInfo.CharModel;
            CharacterView charView = playInfo.CharView;
            CharacterManager charMgr = playInfo.WorldStageControllable.CharacterManager;

            // An empty target list, or a first id whose controller is gone, ends the cast before
            // any effect or animation.
            if (playInfo.TargetObjectIDs.Count <= 0)
                yield break;

            string targetObjID = playInfo.TargetObjectIDs[0];
            CharacterModel targetModel = null;
            CharacterController targetCtrl;
            if (charMgr.TryGetCtrl(targetObjID, out targetCtrl) == true) {
                targetModel = targetCtrl.CharacterModel;
            }
            else {
                yield break;
            }

            // Points the caster at the struck target before the effects play.
            charModel.BindTargetActorModel(targetCtrl.ActorModel, true);

            // The start effect is placed at the caster's position. The shield effect is attached
            // to the caster only after emphasis ends.
            ObjectEventManager.RaiseEvent(new CreateEffectObjectEvent(_skillStartingEffectID, charModel.CurrentPosition));

            charView.PlaySkillAnimation(_shieldAttackAnimationName);
            yield return _StartSkillEmphasis(playInfo, "main_angry");
            yield return _EndSkillEmphasis(playInfo, 0.15f);
            ObjectEventManager.RaiseEvent(new CreateActorEffectObjectEvent(_shieldEffectID, charModel.ObjectID));

            if (targetModel.IsDodgeSucceed() == false) {
                _ApplyDamageModel(charModel, targetModel, _skillStat.SkillDamage, _skillStat.DamageScale);
                // The target's action skill is cancelled after its damage, and then the condition
                // is added.
                _CancelActionSkill(targetModel.ObjectID);
                targetCtrl.ConditionController.AddCondition(charModel, base.ActionSkillID, _areaTargetConditionID, _skillStat.ConditionDuration);

                List<CharacterController> enemies = null;
                // The directional area is built from the target's position and the caster's
                // position. The false and true take the same places as the enemy and same-team
                // flags in the other skills' area searches.
                if (charMgr.TryFindSkillAreaControllers(charModel.TeamID, false, true, SearchInfo.GetEllipseSubArea(targetModel.CurrentPosition, charModel.CurrentPosition), out enemies) == true) {
                    foreach (var ctrl in enemies) {
                        CharacterModel enemyModel = ctrl.CharacterModel;
                        // The main target is already handled, so it is skipped here.
                        if (enemyModel.IsObjectID(targetModel.ObjectID) == true)
                            continue;

                        // Splash victims take damage without a dodge roll, unlike the main target.
                        _ApplyDamageModel(charModel, enemyModel, _skillStat.SplashSkillDamage, _skillStat.SplashDamageScale);
                        ctrl.ConditionController.AddCondition(charModel, base.ActionSkillID, _areaTargetConditionID, _skillStat.ConditionDuration);

                        _CancelActionSkill(enemyModel.ObjectID);
                    }
                }
            }
            else {
                ObjectEventManager.RaiseEvent(new ActorDodgedObjectEvent(targetModel));
            }
            
            // 발동 이후 딜레이 
            yield return new WaitForSeconds(0.65f);
        }
    }
}
