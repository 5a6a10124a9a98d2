/*
 * Implements a self-targeted instant skill that makes the caster briefly untargetable and raises
 * its skill damage for a time. IncognitoSkillStat holds the multiplier, and TryPrepare points the
 * search at the caster itself before reading the animation name. A cast plays the animation, shows
 * the start and hit effects on the caster, sets a half-second untargetable window and the damage
 * multiplier, runs emphasis, and then waits.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Telreto.ObjectMapper;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Views;

namespace Telreto.ProjectD.Framework.Models {
    [Mappable]
    public class IncognitoSkillStat {
        /// <summary>
        /// The field initializer gives 1.5 as the starting multiplier.
        /// </summary>
        [MappingField("skill_damage_multiplier", MappingFieldOption.Optional)]
        public float SkillDamageMultiplier = 1.5f;
    }

    public class IncognitoActionSkillModel : ActionSkillModel {
        protected IncognitoSkillStat _skillStat = null;
        private string _aggroRemoveAnimationName = string.Empty;

        public IncognitoActionSkillModel() {
        }

        /// <summary>
        /// Reported as an instant skill for every instance, whatever its data.
        /// </summary>
        public override bool IsInstantSkill {
            get {
                return true;
            }
        }

        public override bool TryPrepare() {
            if (_TryGetSkillStat<IncognitoSkillStat>(out _skillStat) == false)
                return false;

            // Single target, only the caster's own team, and the caster itself may be chosen, so
            // the skill lands on its user.
            base.SearchInfo.IsSingleTarget = true;
            base.SearchInfo.IsIgnoreEnemy = true;
            base.SearchInfo.IsIgnoreSameTeam = false;
            base.SearchInfo.IsTargetOwnSelf = true;
            
            if (_TryGetSkillTypeData<string>("aggro_remove_animation_name", out _aggroRemoveAnimationName) == false)
                return false;

            return base.TryPrepare();
        }

        protected override IEnumerator _OnPlayActionSkill(ActionSkillPlayInfo playInfo) {
            CharacterManager charMgr = playInfo.WorldStageControllable.CharacterManager;
            CharacterView charView = playInfo.CharView;
            CharacterModel charModel = playInfo.CharModel;

            charView.PlaySkillAnimation(_aggroRemoveAnimationName);

            ObjectEventManager.RaiseEvent(new CreateActorEffectObjectEvent(_skillStartingEffectID, charModel.ObjectID));
            ObjectEventManager.RaiseEvent(new CreateActorEffectObjectEvent(_HitEffectID, charModel.ObjectID));
            
            // The untargetable window is 0.5 seconds. Together with the 0.55-second wait at the
            // end it covers most of the cast after emphasis.
            charModel.SetNotTargetableTime(0.50f);
            // The multiplier comes from the loaded stat, so _skillStat must have been set by
            // TryPrepare.
            charModel.SetTemporarySkillDamageMultiplier(_skillStat.SkillDamageMultiplier);

            yield return _StartSkillEmphasis(playInfo, "main_happy");
            yield return _EndSkillEmphasis(playInfo, 0.15f);

            // 준비 끝
            yield return new WaitForSeconds(0.55f);
        }

        /// <summary>
        /// The auto target is always the caster itself, at its own current position, with no
        /// sub-targets.
        /// </summary>
        public override void ChoiceAutoActionTarget(CharacterManager charManager, CharacterModel casterCharModel, out Vector3 groundPos, out List<string> targetObjIDs, out List<string> subTargetObjIDs) {
            groundPos = casterCharModel.CurrentPosition;
            targetObjIDs = new List<string>() { casterCharModel.ObjectID };
            subTargetObjIDs = null;
        }
    }
}
