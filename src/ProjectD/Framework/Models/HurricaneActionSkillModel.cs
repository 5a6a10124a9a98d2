/*
 * Casts an area skill that stuns and then repeatedly damages the characters around a chosen ground
 * point. TryPrepare loads the stat and the skill data into fields and sets up the base search as a
 * multi-target circle that skips the caster's team. The play coroutine reads those fields, so
 * TryPrepare must succeed before a cast. During a cast the caster animates and emphasis runs, then
 * one ground effect is spawned, and each target that can be resolved gets a stun and its own
 * damage coroutine. _skillStat and _damageInterval drive both the effect lifetime and the
 * per-target damage loop.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Telreto.ProjectD.Framework;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Framework.Views;

namespace Telreto.ProjectD.Framework.Models {
    public class HurricaneActionSkillModel : ActionSkillModel {
        private HurricaneSkillStat _skillStat = null;
        /// <summary>
        /// Seconds between damage ticks. It sets the pause in _AsyncApplyDamage and, multiplied by
        /// DamageTicks, the lifetime of the ground effect.
        /// </summary>
        private float _damageInterval = 0f;
        /// <summary>
        /// The value 4 only applies until TryPrepare overwrites it from "target_area_size", which
        /// then becomes the main search size.
        /// </summary>
        private int _mainAreaSize = 4;
        private string _stunConditionID = string.Empty;
        private string _castingAnimationName = string.Empty;
        private string _hurricaneEffectID = string.Empty;

        public HurricaneActionSkillModel() {
        }

        /// <summary>
        /// Before TryPrepare has loaded a stat this reports false; after that it follows the stat's
        /// cancel flag.
        /// </summary>
        protected override bool _containCrowdControl {
            get {
                if (_skillStat == null)
                    return false;
                else
                    return _skillStat.IsSkillCancelable;
            }
        }

        /// <summary>
        /// Each lookup returns false at the first failure. Fields loaded before that point keep
        /// their new values, and the later fields keep their defaults.
        /// </summary>
        public override bool TryPrepare() {
            if (_TryGetSkillStat<HurricaneSkillStat>(out _skillStat) == false)
                return false;

            if (_TryGetSkillNumData("target_area_size", out _mainAreaSize) == false)
                return false;

            if (_TryGetSkillNumData("damage_interval", out _damageInterval) == false)
                return false;

            if (_TryGetSkillTypeData<string>("casting_animation_name", out _castingAnimationName) == false)
                return false;

            if (_TryGetSkillTypeData<string>("stun_condition_id", out _stunConditionID) == false)
                return false;

            if (_TryGetSkillTypeEffectID("ground_effect_id", out _hurricaneEffectID) == false)
                return false;

            base.SearchInfo.IsIgnoreEnemy = false;
            base.SearchInfo.IsIgnoreSameTeam = true;
            base.SearchInfo.MainSearchSize = _mainAreaSize;
            base.SearchInfo.MainTargetType = ActionSkillTargetType.MULTI;
            base.SearchInfo.MainAreaType = ActionSkillAreaType.CIRCLE;

            return base.TryPrepare();
        }

        /// <summary>
        /// Aims at the caster's current target actor, using its position as the ground point and
        /// its id as the only target. A target actor must be bound before this is called.
        /// </summary>
        public override void ChoiceAutoActionTarget(CharacterManager charManager, CharacterModel casterCharModel, out Vector3 groundPos, out List<string> targetObjIDs, out List<string> subTargetObjIDs) {
            groundPos = casterCharModel.TargetActorModel.CurrentPosition;
            targetObjIDs = new List<string>() { casterCharModel.TargetActorModel.ObjectID };
            subTargetObjIDs = null;
        }

        protected override IEnumerator _OnPlayActionSkill(ActionSkillPlayInfo playInfo) {
            CharacterModel casterCharModel = playInfo.CharModel;
            CharacterView casterCharView = playInfo.CharView;
            CharacterManager charMgr = playInfo.WorldStageControllable.CharacterManager;
            ObjectEventManager.RaiseEvent(new CreateActorEffectObjectEvent(_skillStartingEffectID, casterCharModel.ObjectID));

            casterCharView.PlaySkillAnimation(_castingAnimationName);

            yield return _StartSkillEmphasis(playInfo, "face_angry");
            yield return _EndSkillEmphasis(playInfo, 0.25f);    

            yield return new WaitForSeconds(0.5f);

            // Example: with damage_interval 0.5 and 4 DamageTicks, loopDuration is 2 and the
            // ground effect lives for 2.5 seconds.
            var loopDuration = _damageInterval * _skillStat.DamageTicks;
            ObjectEventManager.RaiseEvent(new CreateEffectObjectEvent(_hurricaneEffectID, playInfo.SelectedPosition, loopDuration + 0.5f));

            // Ids whose controller can no longer be found are skipped without any effect.
            foreach (var targetObjID in playInfo.TargetObjectIDs) {
                CharacterController targetCtrl;
                if (charMgr.TryGetCtrl(targetObjID, out targetCtrl) == true) {
                    _ApplyAffect(targetCtrl);
                }
            }

            yield return new WaitForSeconds(0.5f);
        }

        private void _ApplyAffect(CharacterController targetCtrl) {
            CharacterModel targetModel = targetCtrl.CharacterModel;

            // Every target is stunned and damaged; its skill is cancelled only when the stat
            // marks this skill as cancelling.
            if (_skillStat.IsSkillCancelable == true) {
                ObjectEventManager.RaiseEvent(new ActionSkillCancelObjectEvent(targetModel.ObjectID, string.Empty));
            }

            // The stun lasts StunDuration and is credited to this skill's id and caster.
            targetCtrl.ConditionController.AddCondition(_CharModel, base.ActionSkillID, _stunConditionID, _skillStat.StunDuration, 0f);

            // The damage loop is started on the target's controller, not on this skill's
            // coroutine. It therefore keeps ticking after the final half-second wait below
            // returns.
            targetCtrl.StartCoroutine(_AsyncApplyDamage(targetModel));
        }

        private IEnumerator _AsyncApplyDamage(CharacterModel targetModel) {
            // The first tick lands at once and each later tick comes after one interval. With 3
            // ticks at 0.5 seconds, damage lands at 0, 0.5 and 1.0 seconds, and the loop ends at
            // 1.5 seconds.
            for (int i = 0; i < _skillStat.DamageTicks; i++) {
                _ApplyDamageModel(_CharModel, targetModel, _skillStat.SkillDamage, _skillStat.DamageScale);
                yield return new WaitForSeconds(_damageInterval);
            }
        }
    }
}
