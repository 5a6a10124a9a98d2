/*
 * Self-buff skill in which the caster targets itself, plays a casting animation and start effect,
 * and runs a short emphasis. It then adds a damage-reduction condition with the configured
 * duration and scale. DamageReduceStat is filled by the object mapper, and both of its fields are
 * required. TryPrepare loads that stat plus the animation name and condition ID.
 * ChoiceAutoActionTarget picks the caster, and _OnPlayActionSkill applies the condition to the
 * first ID in the target list.
 */
using System.Collections;
using System.Collections.Generic;
using Spine;
using UnityEngine.SceneManagement;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Managers;

namespace Telreto.ProjectD.Framework.Models
{
    /// <summary>
    /// ReduceScale is passed to the condition as its affect value, and Duration as its length.
    /// </summary>
    [ObjectMapper.Mappable]
    public class DamageReduceStat
    {
        [ObjectMapper.MappingField("reduce_scale", ObjectMapper.MappingFieldOption.Required)]
        public float ReduceScale;
      
        [ObjectMapper.MappingField("duration", ObjectMapper.MappingFieldOption.Required)]
        public float Duration;
    }
        

    public class DamageReduceActionSkillModel : ActionSkillModel
    {
        private DamageReduceStat    _skillStat = null;
        private string              _castingAnimationName = string.Empty;
        private string              _damageReduceConditionID = string.Empty;
        
        public DamageReduceActionSkillModel() : base()
        {
            
        }
        
        public override bool TryPrepare()
        {
            if (!_TryGetSkillStat<DamageReduceStat>(out _skillStat))
                return false;
            
            // The existing SearchInfo is changed in place, not replaced, so it must already exist;
            // the settings limit the skill to one friendly target, the caster included, with no
            // area.
            SearchInfo.IsSingleTarget = true;
            SearchInfo.IsIgnoreEnemy = true;
            SearchInfo.IsIgnoreSameTeam = false;
            SearchInfo.IsIgnoreSelf = false;
            SearchInfo.MainSearchSize = 0;
            
            if (!_TryGetSkillTypeData<string>("casting_animation_name", out _castingAnimationName))
                return false;
            if (!_TryGetSkillTypeData<string>("damage_reduce_condition_id", out _damageReduceConditionID))
                return false;
            
            return base.TryPrepare();
        }
        
        public override void ChoiceAutoActionTarget(CharacterManager charManager, CharacterModel casterCharModel,
                                                    out UnityEngine.Vector3 groundPos,
                                                    out System.Collections.Generic.List<string> targetObjIDs,
                                                    out System.Collections.Generic.List<string> subTargetObjIDs)
        {
            groundPos = casterCharModel.CurrentPosition;
            targetObjIDs = new List<string>() { casterCharModel.ObjectID };
            subTargetObjIDs = new List<string>();
        }
        
        protected override IEnumerator _OnPlayActionSkill(ActionSkillPlayInfo playInfo)
        {
            var charModel   = playInfo.CharModel;
            var charView    = playInfo.CharView;
            var charMgr     = playInfo.WorldStageControllable.CharacterManager;

            // An empty target list ends the skill at once, before any animation.
            if (playInfo.TargetObjectIDs.Count == 0)
                yield break;
                
            string targetObjID = playInfo.TargetObjectIDs[0];
            
            CharacterController targetCtrl;
            // A missing target controller still makes the skill last one second, with no animation
            // or buff.
            if (!charMgr.TryGetCtrl(targetObjID, out targetCtrl))
            {
                yield return new UnityEngine.WaitForSeconds(1.0f);
                yield break;
            }

            charView.PlaySkillAnimation(_castingAnimationName);
            ObjectEventManager.RaiseEvent(new CreateActorEffectObjectEvent(_skillStartingEffectID, _CharModel.ObjectID));
            
            yield return _StartSkillEmphasis(playInfo, "main_happy");
            yield return _EndSkillEmphasis(playInfo, 0.15f);
            
            // The condition is added only after both emphasis steps have finished.
            targetCtrl.ConditionController.AddCondition(charModel, ActionSkillID, _damageReduceConditionID, _skillStat.Duration, _skillStat.ReduceScale);

            // Keeps the skill running 0.65 seconds after the buff is applied.
            yield return new UnityEngine.WaitForSeconds(0.65f);
        }
    }
}
