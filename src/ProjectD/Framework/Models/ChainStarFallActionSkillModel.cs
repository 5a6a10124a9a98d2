/*
 * Implements a repeated star-fall strike over a set of targets. TryPrepare loads the stat, a
 * looping animation and the star-fall effect, and sets a multi-target circle search of size 4 that
 * skips the caster's team. Play starts the animation and emphasis, then waits for
 * _AsyncApplyStarFall, run on the CharacterManager. That routine orders the targets nearest-first
 * and strikes them in rounds until MaxOverlapCount rounds or MaxInteractCount strikes are reached.
 * Each strike spawns an effect at once, but its damage lands 0.35s later through
 * _AsyncApplyDamageModel.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Telreto.ObjectMapper;
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Framework.Interfaces;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Views;
using CharacterController = Telreto.ProjectD.Framework.Controllers.CharacterController;

namespace Telreto.ProjectD.Framework.Models
{
    [Mappable()]
    public class ChainStarFallSkillStat
    {
        /// <summary>
        /// All four keys are optional. DamageScale and SkillDamage stay 0 when absent, while the
        /// counts default to 8 and 3.
        /// </summary>
        [MappingField("damage_scale", MappingFieldOption.Optional)]
        public Single DamageScale;

        [MappingField("skill_damage", MappingFieldOption.Optional)]
        public Single SkillDamage;

        [MappingField("max_count", MappingFieldOption.Optional)]
        public Int32 MaxInteractCount = 8;

        [MappingField("max_overlap_count", MappingFieldOption.Optional)]
        public Int32 MaxOverlapCount = 3;
    }

    public class ChainStarFallActionSkillModel : ActionSkillModel
    {
        #region [[ 필드 ]]
        /// <summary>
        /// The wait between targets within one round. _cycleInterval is the wait between rounds.
        /// </summary>
        private const Single _fallInterval = 0.7f;
        private const Single _cycleInterval = 0.5f;
        
        protected ChainStarFallSkillStat _skillStat = null;

        private String _skillRepeatAnimation = String.Empty;

        private String _starFallEffectID = String.Empty;
        #endregion // 필드

        #region [[ 속성 ]]
        public override Boolean IsInstantSkill
        {
            get
            {
                return false;
            }
        }
        #endregion // 속성

        #region [[ 생성자 ]]
        public ChainStarFallActionSkillModel() : base() { }
        #endregion // 생성자

        #region [[ Public 함수 ]]
        public override Boolean TryPrepare()
        {
            if (!_TryGetSkillStat(out _skillStat))
            {
                return false;
            }

            // Range
            {
                base.SearchInfo.IsSingleTarget = false;
                base.SearchInfo.IsIgnoreEnemy = false;
                base.SearchInfo.IsIgnoreSameTeam = true;
                base.SearchInfo.MainSearchSize = 4;
                base.SearchInfo.MainTargetType = ActionSkillTargetType.MULTI;
                base.SearchInfo.MainAreaType = ActionSkillAreaType.CIRCLE;
            }

            // Anim & Effect
            {
                if (!_TryGetSkillTypeData("skill_repeat_animation_name", out _skillRepeatAnimation))
                {
                    return false;
                }

                if (!_TryGetSkillTypeEffectID("star_fall_effect_id", out _starFallEffectID))
                {
                    return false;
                }
            }

            return base.TryPrepare();
        }

        protected override IEnumerator _OnPlayActionSkill(ActionSkillPlayInfo playInfo)
        {
            CharacterModel casterCharModel = playInfo.CharModel;
            CharacterView casterCharView = playInfo.CharView;
            CharacterManager charMgr = playInfo.WorldStageControllable.CharacterManager;

            ObjectEventManager.RaiseEvent(new CreateActorEffectObjectEvent(_skillStartingEffectID,
                                          casterCharModel.ObjectID, 5.0f));

            
            // The second argument is true, so the repeat animation loops while the strikes run.
            casterCharView.PlayConditionAnimation(_skillRepeatAnimation, true);

            yield return _StartSkillEmphasis(playInfo, "face_angry");
            yield return _EndSkillEmphasis(playInfo, 0.25f);

            // Runs the routine on the CharacterManager's coroutine host, and yielding on it waits
            // for the routine to finish.
            yield return charMgr.StartCoroutine(_AsyncApplyStarFall(playInfo));
            
            yield return new WaitForSeconds(0.5f);
        }

        protected IEnumerator _AsyncApplyStarFall(ActionSkillPlayInfo playInfo)
        {
            CharacterModel charModel = playInfo.CharModel;
            CharacterManager charMgr = playInfo.WorldStageControllable.CharacterManager;
            List<String> targetObjIDs = playInfo.TargetObjectIDs;

            List<CharacterController> targetCtrlList = new List<CharacterController>();
            // IDs with no matching controller are dropped, so the strike list can be shorter than
            // the target list.
            foreach(String targetObjID in targetObjIDs)
            {
                CharacterController outCtrl;
                if (charMgr.TryGetCtrl(targetObjID, out outCtrl))
                {
                    targetCtrlList.Add(outCtrl);
                }
            }

            // Sorted once, in ascending Distance from the caster, so every round strikes the
            // nearest target first.
            targetCtrlList.Sort((aEnemy, bEnemy) =>
                {
                    Int32 aEstimateDist = charModel.CurrentCoord.Distance(aEnemy.CharacterModel.CurrentCoord);
                    Int32 bEstimateDist = charModel.CurrentCoord.Distance(bEnemy.CharacterModel.CurrentCoord);
                    return aEstimateDist.CompareTo(bEstimateDist);
                });
            
            Int32 hitCount = 0;
            // Worked example: with 3 targets, MaxOverlapCount 3 and MaxInteractCount 8, rounds one
            // and two strike 6 times. Round three stops after its second strike, the 8th overall.
            // Dodged strikes also count.
            for ( Int32 i=0; i < _skillStat.MaxOverlapCount; ++i)
            {
                foreach (CharacterController targetCtrl in targetCtrlList)
                {
                    CharacterModel targetModel = targetCtrl.CharacterModel;
                    ObjectEventManager.RaiseEvent(new CreateActorEffectObjectEvent(_starFallEffectID,
                                      targetModel.ObjectID));
                    if (!targetModel.IsDodgeSucceed())
                    {
                        // Damage runs as a coroutine on the target's controller, so it lands after
                        // the loop has already moved on.
                        targetCtrl.StartCoroutine(_AsyncApplyDamageModel(charModel, targetModel));
                    }
                    else
                    {
                        ObjectEventManager.RaiseEvent(new ActorDodgedObjectEvent(targetModel));
                    }

                    hitCount++;
                    if (hitCount >= _skillStat.MaxInteractCount)
                    {
                        break;
                    }
                    else if (!targetModel.IsObjectID(targetCtrlList[targetCtrlList.Count-1].CharacterModel.ObjectID))
                    {
                        yield return TimeManager.Instance.WaitForTimeSpan(_fallInterval);
                    }
                }

                if (hitCount >= _skillStat.MaxInteractCount)
                {
                    break;
                }
                else
                {
                    // This wait also runs after the final round when the strike cap was not
                    // reached.
                    yield return TimeManager.Instance.WaitForTimeSpan(_cycleInterval);
                }
            }
        }

        private IEnumerator _AsyncApplyDamageModel(CharacterModel casterCharModel, CharacterModel targetCharModel)
        {
            yield return new WaitForSeconds(0.35f);
            _ApplyDamageModel(casterCharModel, targetCharModel, _skillStat.SkillDamage, _skillStat.DamageScale);
        }

        public override void ChoiceAutoActionTarget(CharacterManager charManager, 
            CharacterModel casterCharModel, out Vector3 groundPos, 
            out List<String> targetObjIDs, out List<String> subTargetObjIDs)
        {
            // Requires the caster to have a TargetActorModel. That actor becomes the only target
            // and the ground position, and no sub targets are returned.
            groundPos = casterCharModel.TargetActorModel.CurrentPosition;
            targetObjIDs = new List<String>() { casterCharModel.TargetActorModel.ObjectID };
            subTargetObjIDs = null;
        }
        #endregion // Public 함수
    }
}
