/*
 * Defines an instant flash skill that hits, with no projectile, every enemy in front of the caster
 * on nearly the same row. TryPrepare must run first: it loads the stat, replaces SearchInfo with a
 * new single-target search, and reads the animation name, the condition ID and the flash effect.
 * Playing the skill skips the moving phase, runs the emphasis, then selects enemies by facing side
 * and row distance. Each selected enemy either dodges or takes damage plus the configured
 * condition.
 */
using System.Collections;
using System.Collections.Generic;
using Telreto.ObjectMapper;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Framework.Views;
using UnityEngine;
using Telreto.ProjectD.Framework.Interfaces;
using Telreto.ProjectD.Framework.Controllers;

namespace Telreto.ProjectD.Framework.Models
{
	[Mappable]
	public class GoldenFlashSkillStat {
		[MappingField("skill_damage", MappingFieldOption.Required)] 
		public float SkillDamage;
		[MappingField("damage_scale", MappingFieldOption.Required)] 
		public float DamageScale;

		[MappingField("condition_duration", MappingFieldOption.Required)] 
		public float ConditionDuration;
		[MappingField("condition_affect_value", MappingFieldOption.Required)] 
		public float ConditionAffectValue;
	}

	public class GoldenFlashActionSkillModel : ActionSkillModel {
		/// <summary>
		/// Maximum row distance, in DistanceY units, between caster and enemy for the flash to
		/// reach; 1 allows the same row and the rows next to it.
		/// </summary>
		private const int _maxYDist = 1;

		private GoldenFlashSkillStat _skillStat;
		private CharacterModel _casterCharModel;

		// skillTypeData
		private string _castingAnimationName = string.Empty;
		/// <summary>
		/// Read from skill type data and applied to every enemy that does not dodge.
		/// </summary>
		private string _targetConditionID = string.Empty;

		// skillTypeEffect
		private string _flashEffectID = string.Empty;
		public GoldenFlashActionSkillModel () { }

		public override bool IsInstantSkill { get { return true; }}

		// Prepare

		public override bool TryPrepare() {

			if (!_TryGetSkillStat (out _skillStat))
				return false;

			// Unlike the other skills, this one replaces SearchInfo with a fresh object, so any
			// earlier settings on it are gone.
			this.SearchInfo = new ActionSkillTargetSearchInfo ();
			this.SearchInfo.IsSingleTarget = true;
			this.SearchInfo.IsIgnoreEnemy = false;
			this.SearchInfo.IsIgnoreSameTeam = true;

			if (!_TryGetSkillTypeData("casting_animation_name", out _castingAnimationName))
				return false;

			if (!_TryGetSkillTypeData("target_condition_id", out _targetConditionID))
				return false;

			if (!_TryGetSkillTypeEffectID ("flash_effect_id", out _flashEffectID))
				return false;

			return base.TryPrepare();
		}

		/// <summary>
		/// Yields nothing, so no movement step happens before the cast.
		/// </summary>
		protected override IEnumerator _OnMovingActionSkill(ActionSkillPlayInfo playInfo)
		{
			yield break;
		}

		protected override IEnumerator _OnPlayActionSkill(ActionSkillPlayInfo playInfo)
		{
			var charModel = playInfo.CharModel;
			CharacterView charView = playInfo.CharView;
			_casterCharModel = charModel;

			charView.PlaySkillAnimation(_castingAnimationName);
			ObjectEventManager.RaiseEvent(new CreateEffectObjectEvent(_skillStartingEffectID, charModel.CurrentPosition));

			yield return _StartSkillEmphasis (playInfo, "main_angry");

			yield return _EndSkillEmphasis (playInfo, 0.15f);

			// The flash and the hits come only after both emphasis steps have finished.
			ObjectEventManager.RaiseEvent(new CreateActorEffectObjectEvent(_flashEffectID, charModel.ObjectID));
			var charMgr = playInfo.WorldStageControllable.CharacterManager;
			List<CharacterModel> targetEnemies;
			// _TrySelectSuitableEnemies always returns true, so this block always runs; with an
			// empty list nothing is hit.
			if (_TrySelectSuitableEnemies (charMgr, charModel, _maxYDist, out targetEnemies)) {
				foreach (var enemy in targetEnemies) {
					if (!enemy.IsDodgeSucceed()) {
						_ApplyDamageModel(charModel, enemy, _skillStat.SkillDamage, _skillStat.DamageScale);
						CharacterController enemyCtrl;
						// Damage has already been applied by this point; the condition is added
						// only when the enemy's controller is found.
						if (charMgr.TryGetCtrl (enemy.ObjectID, out enemyCtrl)) {
							var condCtrl = enemyCtrl.ConditionController;
							condCtrl.AddCondition(charModel, ActionSkillID, _targetConditionID, _skillStat.ConditionDuration, _skillStat.ConditionAffectValue, true);
						}
					} else {
						ObjectEventManager.RaiseEvent (new ActorDodgedObjectEvent (enemy));
					}
				}
			}

			// The closing wait goes through TimeManager instead of WaitForSeconds.
			yield return BehaviourSingleton<TimeManager>.Instance.WaitForTimeSpan(0.65f);
		}

		/// <summary>
		/// Walks every actor controller, skips non-characters and the caster's team, and keeps
		/// enemies that are in front of the caster on the x axis and within yDist rows.
		/// </summary>
		private bool _TrySelectSuitableEnemies (CharacterManager charManager, CharacterModel casterCharModel, int yDist, out List<CharacterModel> selectedEnemies) {
			selectedEnemies = new List<CharacterModel> ();
			Vector3 casterDir = casterCharModel.FrontDirection;
			foreach (var ctrl in charManager.TotalActorControllers) {
				var charModel = ctrl.ActorModel as CharacterModel;
				if (charModel == null)
					continue;

				if (charModel.IsTeamID(casterCharModel.TeamID))
					continue;

				// The sign test puts the enemy in front. With the caster facing +x (x of 1) at x
				// 2, an enemy at x 5 gives 1 × (2 − 5) = −3, which is in front; an enemy at x 0
				// gives +2 and is skipped; one at the same x gives 0 and is skipped too.
				bool isRight = (casterDir.x * (casterCharModel.CurrentPosition.x - charModel.CurrentPosition.x)) < 0;

				if (!isRight)
					continue;
				
				// DistanceY is compared inclusively, so with yDist 1 an enemy one row away is
				// still kept.
				if (charModel.CurrentCoord.DistanceY(casterCharModel.CurrentCoord) <= yDist)
					selectedEnemies.Add (charModel);
			}

			return true;
		}
	}
}
