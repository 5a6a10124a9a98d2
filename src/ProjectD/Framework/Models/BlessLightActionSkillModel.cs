/*
 * Implements a healing skill aimed at one ally. TryPrepare loads the stat, the casting animation,
 * the target effect and the affect delay, then sets SearchInfo so that the main target is a single
 * ally and the sub area is a circle sized by ConditionAreaSize. ChoiceAutoActionTarget picks the
 * lowest-HP teammate. _OnPlayActionSkill heals that target after a delay, then gives a condition
 * to each character found in the sub area around the target. Play reads _skillStat and the loaded
 * IDs, so it depends on TryPrepare having succeeded.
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
    public class BlessLightActionSkillModel : ActionSkillModel
	{
		#region [[ 필드 ]]
		/// <summary>
		/// Set by TryPrepare. Play reads HealPoint, HealScale and the Condition* values from it, so
		/// it is null until TryPrepare has run.
		/// </summary>
		private BlessLightSkillStat _skillStat = null;

        private string _castingAnimationName = string.Empty;
        private string _targetEffectID = string.Empty;
        /// <summary>
        /// Seconds between spawning the target effect and applying the heal. TryPrepare replaces
        /// the 0.5 initializer with the affect_delay data value.
        /// </summary>
        private float _affectDelay = 0.5f;
		#endregion // 필드

		#region [[ 생성자 ]]
		public BlessLightActionSkillModel () : base() { }
		#endregion // 생성자

		#region [[ 오버라이드 함수 ]]
		public override Boolean TryPrepare()
		{
			// Each lookup returns false on its first failure, so base.TryPrepare runs only after
			// every value has been loaded.
			if (!_TryGetSkillStat(out _skillStat))
			{
				return false;
			}

			if (!_TryGetSkillTypeData("casting_animation_name", out _castingAnimationName))
			{
				return false;
			}

			if (!_TryGetSkillTypeEffectID("target_effect_id", out _targetEffectID))
			{
				return false;
			}

			if(!_TryGetSkillNumData("affect_delay", out _affectDelay)) {
				return false;
			}

			// Enemies are ignored and the same team is kept, with a search size of 1, so the main
			// target is one ally.
			base.SearchInfo.IsSingleTarget = true;
			base.SearchInfo.IsIgnoreEnemy = true;
			base.SearchInfo.IsIgnoreSameTeam = false;
			base.SearchInfo.MainSearchSize = 1;
			base.SearchInfo.MainTargetType = ActionSkillTargetType.SINGLE;
			base.SearchInfo.MainAreaType = ActionSkillAreaType.CIRCLE;

			// The sub area is later centred on the healed target through GetEllipseSubArea.
			base.SearchInfo.SubSearchSize = _skillStat.ConditionAreaSize;
			base.SearchInfo.SubTargetType = ActionSkillTargetType.MULTI;
			base.SearchInfo.SubAreaType = ActionSkillAreaType.CIRCLE;

            return base.TryPrepare();
        }

        public override void ChoiceAutoActionTarget(CharacterManager charManager,
            CharacterModel casterCharModel, out Vector3 groundPos,
            out List<String> targetObjIDs, out List<String> subTargetObjIDs)
        {
            // Only targetObjIDs can receive an entry. If no teammate is found, the list stays
            // empty and play stops before it heals anyone.
            groundPos = casterCharModel.CurrentPosition;
            targetObjIDs = new List<String>();
            subTargetObjIDs = new List<String>();
			
			String lowestHpObjectID = String.Empty;
			if(_TryFindLowestHpObjectIDInTeam(charManager, casterCharModel, out lowestHpObjectID)) {
				targetObjIDs.Add(lowestHpObjectID);
			}
        }

        protected override IEnumerator _OnPlayActionSkill(ActionSkillPlayInfo playInfo)
        {
            CharacterModel casterCharModel = playInfo.CharModel;
			CharacterView casterCharView = playInfo.CharView;
            CharacterManager charMgr = playInfo.WorldStageControllable.CharacterManager;

            ObjectEventManager.RaiseEvent(new CreateActorEffectObjectEvent(_skillStartingEffectID, casterCharModel.ObjectID));
			casterCharView.PlaySkillAnimation(_castingAnimationName);
			
			
			yield return _StartSkillEmphasis(playInfo, "face_angry");
            yield return _EndSkillEmphasis(playInfo, 0.25f);

            yield return new WaitForSeconds(0.5f);

            CharacterController targetCtrl = null;
            Vector3 effectPos = playInfo.SelectedPosition;
            // effectPos falls back to SelectedPosition. If the lookup fails, targetCtrl stays null
            // and the check below ends the coroutine, so no effect or heal happens.
            if (playInfo.TargetObjectIDs.Count > 0 && 
                charMgr.TryGetCtrl(playInfo.TargetObjectIDs[0], out targetCtrl))
            {
                effectPos = targetCtrl.CharacterModel.CurrentPosition;
            }
            if (targetCtrl == null)
            {
                yield break;
            }
            CharacterModel targetModel = targetCtrl.CharacterModel;
            ObjectEventManager.RaiseEvent(new CreateEffectObjectEvent(_targetEffectID,
                                          effectPos));

			// 회복 딜레이를 둠.
			yield return TimeManager.Instance.WaitForTimeSpan(_affectDelay);
			
			ObjectEventManager.RaiseEvent(new CreateActorEffectObjectEvent(_HitEffectID,
                                          targetModel.ObjectID));
			
			// 주요 대상 회복.
			{
				// Worked example: with HealPoint 100, HealScale 0.5 and caster AttackPoint 200,
				// the target gains 100 + 0.5 × 200 = 200 HP.
				Single healPoint = _skillStat.HealPoint + (_skillStat.HealScale * casterCharModel.AttackPoint);
				targetModel.AddHp(healPoint);				
			}
			
			// 조건 범위 회복.
			List<CharacterController> subTargetCtrls = null;
            // The loop runs only when the lookup succeeds. The area is built from the target's
            // position, with the caster's position as the second argument.
            if (charMgr.TryFindSkillAreaControllers(casterCharModel.TeamID, true, false, base.SearchInfo.GetEllipseSubArea(targetModel.CurrentPosition, casterCharModel.CurrentPosition), out subTargetCtrls))
            {
                foreach (CharacterController subTargetCtrl in subTargetCtrls)
                {
                    InGameCharConditionController condCtrl = subTargetCtrl.ConditionController;
                    // This value is the same for every sub target. For example, 10 + 0.2 × 200
                    // gives 50 for a caster with 200 AttackPoint.
                    Single affectValue = _skillStat.ConditionAffectValue + (_skillStat.ConditionAffectValueScale * casterCharModel.AttackPoint);
                    ObjectEventManager.RaiseEvent(new CreateActorEffectObjectEvent(_HitEffectID,
                                                  subTargetCtrl.CharacterModel.ObjectID));
                    condCtrl.AddCondition(casterCharModel, base.ActionSkillID, _skillStat.ConditionID, _skillStat.ConditionDuration, affectValue, true);
                }
            }

			// A fixed trailing wait after all conditions have been applied, before the coroutine
			// finishes.
			yield return new WaitForSeconds(0.5f);
		}
        #endregion // 오버라이드 함수
    }
}
