/*
 * Runs the earthquake skill, which shakes a circle of ground and leaves conditions on every enemy
 * it catches. TryPrepare reads the stat block and named config strings, then sets up a
 * multi-target circle search that skips the caster's team. _OnPlayActionSkill plays the start
 * effect, the casting animation and emphasis, waits, and spawns a ground effect at the selected
 * position. It then hands each target whose controller can be found to _ApplyAffect, which adds a
 * hit effect and two conditions.
 */
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Framework.Views;
using Spine;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

namespace Telreto.ProjectD.Framework.Models
{
    public class EarthquakeActionSkillModel : ActionSkillModel
    {
        private EarthquakeSkillStat _skillStat;
        /// <summary>
        /// Defaults to 4, but TryPrepare overwrites it from "target_area_size" before the search
        /// size is set.
        /// </summary>
        private int _mainAreaSize = 4;
        private string _confuseConditionID = string.Empty;
        private string _castingAnimationName = string.Empty;
        private string _earthquakeEffectID = string.Empty;

        public EarthquakeActionSkillModel() : base() { }

        public override bool TryPrepare()
        {
            // The lookups run in order and stop at the first failure. base.TryPrepare is reached
            // only when every lookup succeeds, and fields after a failed one keep their defaults.
            if (!_TryGetSkillStat(out _skillStat))
                return false;
            if (!_TryGetSkillNumData("target_area_size", out _mainAreaSize))
                return false;
            if (!_TryGetSkillTypeData("casting_animation_name", out _castingAnimationName))
                return false;
            if (!_TryGetSkillTypeData("confuse_condition_id", out _confuseConditionID))
                return false;
            if (!_TryGetSkillTypeEffectID("ground_effect_id", out _earthquakeEffectID))
                return false;

            // These settings come after the config reads so that MainSearchSize takes the loaded
            // area size rather than the default.
            SearchInfo.IsIgnoreEnemy = false;
            SearchInfo.IsIgnoreSameTeam = true;
            SearchInfo.MainSearchSize = _mainAreaSize;
            SearchInfo.MainTargetType = ActionSkillTargetType.MULTI;
            SearchInfo.MainAreaType = ActionSkillAreaType.CIRCLE;

            return base.TryPrepare();
        }

        public override void ChoiceAutoActionTarget(Managers.CharacterManager charManager, CharacterModel casterCharModel, out Vector3 groundPos, out List<string> targetObjIDs, out List<string> subTargetObjIDs)
        {
            // Auto-targeting aims at the caster's current target actor. It uses that actor's
            // position as the ground point and makes a one-element target list, with no
            // sub-targets.
            groundPos = casterCharModel.TargetActorModel.CurrentPosition;
            targetObjIDs = new List<string>() { casterCharModel.TargetActorModel.ObjectID };
            subTargetObjIDs = null;
        }

        protected override IEnumerator _OnPlayActionSkill(ActionSkillPlayInfo playInfo)
        {
            var casterCharModel = playInfo.CharModel;
            var casterCharView = playInfo.CharView;
            var charMgr = playInfo.WorldStageControllable.CharacterManager;

            ObjectEventManager.RaiseEvent(new Events.CreateActorEffectObjectEvent(_skillStartingEffectID, casterCharModel.ObjectID));
            casterCharView.PlaySkillAnimation(_castingAnimationName);

            yield return _StartSkillEmphasis(playInfo, "face_angry");
            yield return _EndSkillEmphasis(playInfo, 0.25f);

            yield return new WaitForSeconds(0.5f);

            // The ground effect is placed once at the selected position, not on each target.
            ObjectEventManager.RaiseEvent(new Events.CreateEffectObjectEvent(_earthquakeEffectID, playInfo.SelectedPosition, 1.5f));

            // A target ID with no controller in the character manager is skipped and gets neither
            // the hit effect nor any condition.
            foreach (var targetObjID in playInfo.TargetObjectIDs)
            {
                Controllers.CharacterController targetCtrl;
                if (charMgr.TryGetCtrl(targetObjID, out targetCtrl))
                {
                    _ApplyAffect(targetCtrl);
                }
            }

            yield return new WaitForSeconds(0.5f);
        }

        private void _ApplyAffect(Controllers.CharacterController targetCtrl)
        {
            ObjectEventManager.RaiseEvent(new Events.CreateActorEffectObjectEvent(_HitEffectID, targetCtrl.CharacterModel.ObjectID));

            var targetCharModel = targetCtrl.CharacterModel;
            // There is no dodge check, so every found target gets both conditions. Both are
            // credited to _CharModel and this skill's ID, and only the second carries an affect
            // value.
            targetCtrl.ConditionController.AddCondition(_CharModel, ActionSkillID, _confuseConditionID, _skillStat.ConfuseDuration);
            targetCtrl.ConditionController.AddCondition(_CharModel, ActionSkillID, _skillStat.ConditionID, _skillStat.ConditionDuration, _skillStat.ConditionAffectValue);
        }

    }
}
