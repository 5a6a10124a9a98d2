/*
 * Guard skill in which the caster stops moving and gets a damage reduction rate on its damage
 * controller. It plays a looping defence pose if its view has that animation. After the emphasis
 * period it sets the rate back to zero. DefencingSkillStat is mapped from stat data, and both of
 * its fields are required. TryPrepare loads the stat and animation name and sets a self-targeting
 * search with no area. _OnPlayActionSkill needs the caster's controller and does nothing if it
 * cannot be found.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Managers;

namespace Telreto.ProjectD.Framework.Models
{
    [ObjectMapper.Mappable]
    public class DefencingSkillStat
    {
        [ObjectMapper.MappingField("damage_reduce_rate", ObjectMapper.MappingFieldOption.Required)]
        public float DamageReduceRate;
      
        [ObjectMapper.MappingField("damage_reduce_duration", ObjectMapper.MappingFieldOption.Required)]
        public float DamageReduceDuration;
    }
    
    public class DefencingSkillModel : ActionSkillModel
    {
        private string              _defencingAnimationName = string.Empty;
        
        protected DefencingSkillStat   _skillStat = null;
        
        public DefencingSkillModel() : base()
        {
            
        }
        
        public override bool TryPrepare()
        {
            if (!_TryGetSkillStat<DefencingSkillStat>(out _skillStat))
                return false;
            
            SearchInfo.IsTargetOwnSelf = true;
            SearchInfo.IsIgnoreSelf = false;
            
            SearchInfo.MainSearchSize = 0;
            
            if (!_TryGetSkillTypeData<string>("defencing_animation_name", out _defencingAnimationName))
                return false;
            
            return base.TryPrepare();
        }
        
        protected override IEnumerator _OnPlayActionSkill(ActionSkillPlayInfo playInfo)
        {
            var charModel = playInfo.CharModel;
            var charView  = playInfo.CharView;
            var charMgr   = playInfo.WorldStageControllable.CharacterManager;
            var mover     = playInfo.Mover;
            
            CharacterController charCtrl = null;
            if (!charMgr.TryGetCtrl(charModel.ObjectID, out charCtrl))
                yield break;
            
            // Movement is stopped before the rate is set, so the caster holds its position while
            // guarding.
            mover.StopMoving();

            var charDamageCtrl = charCtrl.DamageController;
            // The rate is set directly on the damage controller rather than added as a condition,
            // and it stays in effect until the reset at the end.
            charDamageCtrl.SetReduceDamageRate(_skillStat.DamageReduceRate);

            string aniFullName = string.Empty;
            // The pose is played only when the view resolves the animation name; without it, the
            // reduction still applies.
            if (charView.TryGetAnimationFullName(_defencingAnimationName, out aniFullName))
            {
                charView.PlayConditionAnimation(_defencingAnimationName, true);
            }

            yield return _StartSkillEmphasis(playInfo, "main_angry");
            // The reduction lasts about the duration minus 0.2 seconds, so a duration of 3 gives
            // 2.8; a duration under 0.2 makes this delay negative.
            yield return _EndSkillEmphasis(playInfo, _skillStat.DamageReduceDuration-0.2f);
            
            // The rate is reset to zero, not to whatever rate was in place before the skill.
            charDamageCtrl.SetReduceDamageRate(0.0f);
        }
        
        public override void ChoiceAutoActionTarget(CharacterManager charManager, CharacterModel casterCharModel,
                                                    out UnityEngine.Vector3 groundPos,
                                                    out List<string> targetObjIDs,
                                                    out List<string> subTargetObjIDs)
        {
            // Targeting points at the caster's target actor even though the skill acts on the
            // caster, so TargetActorModel must be set.
            groundPos = casterCharModel.TargetActorModel.CurrentPosition;
            targetObjIDs = new List<string> { casterCharModel.TargetActorModel.ObjectID };
            subTargetObjIDs = null;
        }
    }
}
