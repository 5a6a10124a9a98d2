/*
 * Implements a burst attack centred on the caster. It hits everyone inside an outer circle,
 * dealing inner-circle damage to those who are also in the smaller circle. BurstSkillStat carries
 * both damage pairs and the condition duration from skill data. TryPrepare replaces SearchInfo
 * with fixed circles of size 2 and 6, then loads the animation, the condition ID and three effect
 * IDs. Play runs the animation and emphasis, waits 0.65s and calls _ApplyAreaDamage. For every
 * target that does not dodge, that method deals damage, cancels the target's action skill and adds
 * the target condition.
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
	/// <summary>
	/// Filled by the object mapper. All five fields are marked Required.
	/// </summary>
	[Mappable()]
    public class BurstSkillStat
    {
        [MappingField("inner_skill_damage", MappingFieldOption.Required)]
        public Single InnerSkillDamage;

        [MappingField("inner_damage_scale", MappingFieldOption.Required)]
        public Single InnerDamageScale;
		
		[MappingField("outer_skill_damage", MappingFieldOption.Required)]
        public Single OuterSkillDamage;

        [MappingField("outer_damage_scale", MappingFieldOption.Required)]
        public Single OuterDamageScale;
		
		[MappingField("condition_duration", MappingFieldOption.Required)]
        public Single ConditionDuration;
    }

    public class BurstActionSkillModel : ActionSkillModel
    {
        #region [[ 필드 ]]
        private BurstSkillStat _skillStat = null;
		
		/// <summary>
		/// Radius of the inner circle, fixed in code and not read from skill data. Targets inside
		/// it take the Inner* damage.
		/// </summary>
		private Int32 _innerAreaSize = 2;
		/// <summary>
		/// Radius of the outer circle. Every target hit is drawn from this circle.
		/// </summary>
		private Int32 _maxAreaSize = 6;
		
		private String _burstAnimationName = string.Empty;
        private String _targetConditionID = String.Empty;

        private String _innerTargetEffect = String.Empty;
        private String _outerTargetEffectID = String.Empty;

        private String _casterBurstEffectID = String.Empty;
        #endregion // 필드

        #region [[ 속성 ]]
        /// <summary>
        /// Reports crowd control, in line with _ApplyAreaDamage cancelling each target's action
        /// skill and adding a condition.
        /// </summary>
        protected override Boolean _containCrowdControl
        {
            get
            {
                return true;
            }
        }

        public override Boolean IsInstantSkill
        {
            get
            {
                return true;
            }
        }
        #endregion // 속성

        #region [[ 생성자 ]]
        public BurstActionSkillModel() : base() { }
        #endregion // 생성자

        #region [[ 오버라이드 함수 ]]
		public override Boolean TryPrepare()
        {
            if (!_TryGetSkillStat(out _skillStat))
            {
                return false;
            }

            // Range
            {
                // A new SearchInfo discards whatever the base set up. Only IsTargetOwnSelf and the
                // two circle settings are changed from the constructor defaults.
                base.SearchInfo = new ActionSkillTargetSearchInfo();
                base.SearchInfo.IsTargetOwnSelf = true;

                {
                    base.SearchInfo.MainSearchSize = _innerAreaSize;
                    base.SearchInfo.MainTargetType = ActionSkillTargetType.MULTI;
                    base.SearchInfo.MainAreaType = ActionSkillAreaType.CIRCLE;
                }

                {
                    base.SearchInfo.SubSearchSize = _maxAreaSize;
                    base.SearchInfo.SubTargetType = ActionSkillTargetType.MULTI;
                    base.SearchInfo.SubAreaType = ActionSkillAreaType.CIRCLE;
                }
            }

            // Anim & Effect
            {
                // Any failed lookup returns false before base.TryPrepare is reached.
                if (!_TryGetSkillTypeData("burst_animation_name", out _burstAnimationName))
                {
                    return false;
                }
            }

            // CondtionID
            {
                if (!_TryGetSkillTypeData("target_condition_id", out _targetConditionID))
                {
                    return false;
                }
            }

            // Effect
            {
                if (!_TryGetSkillTypeEffectID("caster_burst_effect_id", out _casterBurstEffectID))
                {
                    return false;
                }

                if (!_TryGetSkillTypeEffectID("inner_target_effect_id", out _innerTargetEffect))
                {
                    return false;
                }

                if (!_TryGetSkillTypeEffectID("outer_target_effect_id", out _outerTargetEffectID))
                {
                    return false;
                }
            }

            return base.TryPrepare();
        }

        protected override IEnumerator _OnPlayActionSkill(ActionSkillPlayInfo playInfo)
        {
            CharacterModel charModel = playInfo.CharModel;
            CharacterView charView = playInfo.CharView;

            // instantSkill
			charView.PlaySkillAnimation(_burstAnimationName);
			
			yield return _StartSkillEmphasis(playInfo, "main_angry");
            yield return _EndSkillEmphasis(playInfo, 0.15f);

            // Damage lands 0.65s after the emphasis ends, followed by a 0.55s tail.
            yield return TimeManager.Instance.WaitForTimeSpan(0.65f);
            _ApplyAreaDamage(playInfo.WorldStageControllable.CharacterManager, charModel);

            yield return TimeManager.Instance.WaitForTimeSpan(0.55f);
        }

        private void _ApplyAreaDamage(CharacterManager charManager, CharacterModel casterCharModel)
        {
            // 시전했다는 표시.
            ObjectEventManager.RaiseEvent(new CreateActorEffectObjectEvent(_casterBurstEffectID,
                                          casterCharModel.ObjectID));

			// 내부 범위 대상
			// 외부 범위 대상
            List<CharacterController> innerTargetCtrls = null;
            List<CharacterController> subTargetCtrls = null;
			
            UnityEngine.Vector3 casterPos = casterCharModel.CurrentPosition;
			
            // Both searches pass the caster's position as both arguments, so the two circles share
            // the caster as their centre.
            charManager.TryFindSkillAreaControllers(casterCharModel.TeamID, false, true, 
                                                    base.SearchInfo.GetEllipseMainArea(casterPos, casterPos), 
                                                    out innerTargetCtrls);
			
            // Only this outer result is iterated. The inner list is used just for the membership
            // check, so an inner target is hit once, through this list.
            charManager.TryFindSkillAreaControllers(casterCharModel.TeamID, false, true, 
                                                    base.SearchInfo.GetEllipseSubArea(casterPos, casterPos), 
                                                    out subTargetCtrls);
			
            foreach(CharacterController subTargetCtrl in subTargetCtrls)
            {
				CharacterModel subTargetModel = subTargetCtrl.CharacterModel; 
                // A target that dodges gets only the dodge event. It takes no damage, keeps its
                // action skill and gets no condition.
                if (subTargetModel.IsDodgeSucceed())
                {
                    ObjectEventManager.RaiseEvent(new ActorDodgedObjectEvent(subTargetModel));
                    continue;
                }
				
				// Membership is a linear Contains over the inner list. For example, a target at
				// distance 1 takes InnerSkillDamage and InnerDamageScale, while one at distance 4
				// takes the Outer values.
				Boolean isInner = innerTargetCtrls.Contains(subTargetCtrl);
                if (isInner)
                {
                    _ApplyDamageModel(casterCharModel, subTargetModel, _skillStat.InnerSkillDamage, _skillStat.InnerDamageScale);
                    ObjectEventManager.RaiseEvent(new CreateActorEffectObjectEvent(_innerTargetEffect,
                                                  subTargetModel.ObjectID));
                }
                else
                {
                    _ApplyDamageModel(casterCharModel, subTargetModel, _skillStat.OuterSkillDamage, _skillStat.OuterDamageScale);
					
                    ObjectEventManager.RaiseEvent(new CreateActorEffectObjectEvent(_outerTargetEffectID,
                                                  subTargetModel.ObjectID));
                }
                // Cancels the target's running action skill before adding the condition. The
                // condition is added with a value of 0 and lasts ConditionDuration.
                _CancelActionSkill(subTargetModel.ObjectID);
                subTargetCtrl.ConditionController.AddCondition(casterCharModel,
                    base.ActionSkillID, _targetConditionID, _skillStat.ConditionDuration, 0, true);
            }
        }
        #endregion // 오버라이드 함수
    }
}
