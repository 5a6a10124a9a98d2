/*
 * Provides single-target heals that restore HP to one teammate. The abstract base loads a heal
 * point and scale, sets a single-target search that skips enemies and keeps allies and self, and
 * reads a casting animation. When auto targeting, it picks the teammate with the lowest HP. When
 * played, it heals the first target ID by an amount each subclass works out from the caster: one
 * uses MindPoint, the other AttackPoint.
 */
using System.Collections;
using System.Collections.Generic;
using Telreto.ObjectMapper;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Framework.Views;
using UnityEngine;

namespace Telreto.ProjectD.Framework.Models
{
	/// <summary>
	/// Both fields are combined as HealPoint + HealScale × a caster stat, and the subclass picks
	/// the stat.
	/// </summary>
	[Mappable]
	public class HealSkillStat {
		[MappingField("heal_point", MappingFieldOption.Required)] 
		public float HealPoint;
		[MappingField("heal_scale", MappingFieldOption.Required)] 
		public float HealScale;
	}

    public abstract class BaseSingleTargetHealActionSkillModel : ActionSkillModel
	{
		protected HealSkillStat _skillStat;
		
		private string _castingAnimationName = string.Empty;

		protected BaseSingleTargetHealActionSkillModel () { }

		public override bool TryPrepare() {
			if (!_TryGetSkillStat (out _skillStat))
				return false;

			this.SearchInfo.IsSingleTarget = true;
			this.SearchInfo.IsIgnoreEnemy = true;
			this.SearchInfo.IsIgnoreSameTeam = false;
			this.SearchInfo.IsIgnoreSelf = false;

			// A search size of 0 goes with the single-target setup; selection comes from
			// ChoiceAutoActionTarget or the target IDs passed in.
			this.SearchInfo.MainSearchSize = 0;

			if (!_TryGetSkillTypeData("casting_animation_name", out _castingAnimationName))
				return false;

			return base.TryPrepare();
		}

		protected override IEnumerator _OnPlayActionSkill(ActionSkillPlayInfo playInfo)
		{
			var charModel = playInfo.CharModel;
			CharacterView charView = playInfo.CharView;
			var charMgr = playInfo.WorldStageControllable.CharacterManager;
			// With no target the coroutine ends at once, with no animation and no wait.
			if (playInfo.TargetObjectIDs.Count == 0)
				yield break;

			var targetObjID = playInfo.TargetObjectIDs[0];
			CharacterController targetCtrl;
			// If the target's controller is gone, the skill still takes 1 second but heals nobody.
			if (!charMgr.TryGetCtrl (targetObjID, out targetCtrl)) {
				yield return new WaitForSeconds(1f);
				yield break;
			}

			var targetModel = targetCtrl.CharacterModel;

			charView.PlaySkillAnimation (_castingAnimationName);
			yield return _StartSkillEmphasis(playInfo, "main_happy");
			yield return _EndSkillEmphasis (playInfo, 0.15f);

			ObjectEventManager.RaiseEvent(new CreateActorEffectObjectEvent(_HitEffectID, targetModel.ObjectID));
			// HP is added directly with AddHp, and the amount comes from the subclass formula for
			// this caster.
			targetModel.AddHp (_GetHealPoint (charModel));

			yield return new WaitForSeconds (0.65f);
		}

		public override void ChoiceAutoActionTarget (CharacterManager charManager,
			CharacterModel casterCharModel,
			out Vector3 groundPos,
			out List<string> targetObjIDs,
			out List<string> subTargetObjIDs) {
			
			groundPos = casterCharModel.CurrentPosition;
			targetObjIDs = new List<string> ();
			subTargetObjIDs = new List<string> ();

			var targetObjectID = string.Empty;
			// If no teammate is found, targetObjIDs stays empty and playing the skill ends right
			// away.
			if (_TryFindLowestHpObjectIDInTeam (charManager, casterCharModel, out targetObjectID)) 
				targetObjIDs.Add (targetObjectID);
		}

        protected abstract float _GetHealPoint (CharacterModel casterCharModel);
    }

    public class HealActionSkillModel : BaseSingleTargetHealActionSkillModel {
        public HealActionSkillModel () { }

        protected override float _GetHealPoint (CharacterModel casterCharModel) {
			// With HealPoint 100, HealScale 0.5 and MindPoint 40, the heal is 100 + 0.5 × 40 =
			// 120.
			return _skillStat.HealPoint + _skillStat.HealScale * casterCharModel.MindPoint;
		}
    }

	public class HealBasedAtkActionSkillModel : BaseSingleTargetHealActionSkillModel {
		public HealBasedAtkActionSkillModel () { }

		protected override float _GetHealPoint (CharacterModel casterCharModel) {
			// Same formula, scaled by AttackPoint: 100 + 0.5 × 60 gives 130 for an AttackPoint of
			// 60.
			return _skillStat.HealPoint + _skillStat.HealScale * casterCharModel.AttackPoint;
		}
	}

}
