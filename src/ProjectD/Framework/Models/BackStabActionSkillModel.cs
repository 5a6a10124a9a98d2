/*
 * Runs a single-target skill that warps the caster to the hex behind its target and strikes once.
 * On a hit it also adds a condition whose strength scales with the caster's attack. TryPrepare
 * loads BackStabSkillStat and the attack animation name that _OnPlayActionSkill later plays.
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
using CharacterController = Telreto.ProjectD.Framework.Controllers.CharacterController;

namespace Telreto.ProjectD.Framework.Models
{
	/// <summary>
	/// Mapped stat block. Damage and scale are required; the condition fields are optional and keep
	/// their initial values when absent.
	/// </summary>
	[Mappable]
	public class BackStabSkillStat
	{
		[MappingField("skill_damage", MappingFieldOption.Required)]
		public float SkillDamage;

		[MappingField("damage_scale", MappingFieldOption.Required)]
		public float DamageScale;

		[MappingField("condition_duration", MappingFieldOption.Optional)]
		public float ConditionDuration;

		[MappingField("condition_id", MappingFieldOption.Optional)]
		public string ConditionID = string.Empty;

		[MappingField("condition_affect_value", MappingFieldOption.Optional)]
		public float ConditionAffectValue;

		[MappingField("condition_affect_scale", MappingFieldOption.Optional)]
		public float ConditionAffectScale;
	}

	public class BackStabActionSkillModel : ActionSkillModel
	{
		protected BackStabSkillStat _skillStat;

		private string _backStabAttackAnimationName = string.Empty;

		public override bool IsInstantSkill
		{
			get
			{
				return false;
			}
		}

		public override bool TryPrepare()
		{
			// A failed load still leaves a default instance in _skillStat, yet preparation fails.
			if (!_TryGetSkillStat<BackStabSkillStat>(out _skillStat))
			{
				_skillStat = new BackStabSkillStat();
				return false;
			}
			SearchInfo.IsSingleTarget = true;
			SearchInfo.IsIgnoreEnemy = false;
			SearchInfo.IsIgnoreSameTeam = true;
			if (!_TryGetSkillTypeData("attack_animation_name", out _backStabAttackAnimationName))
			{
				return false;
			}
			return base.TryPrepare();
		}

		protected override global::System.Collections.IEnumerator _OnPlayActionSkill(ActionSkillPlayInfo playInfo)
		{
			CharacterModel casterCharModel = playInfo.CharModel;
			CharacterView casterCharView = playInfo.CharView;
			CharacterManager charMgr = playInfo.WorldStageControllable.CharacterManager;
			ObjectEventManager.RaiseEvent(new CreateActorEffectObjectEvent(_skillStartingEffectID, casterCharModel.ObjectID, 5f));
			if (playInfo.TargetObjectIDs.Count <= 0)
			{
				yield break;
			}
			CharacterController casterCtrl = null;
			CharacterController targetCtrl = null;
			// Only the first target ID is used.
			string targetObjID = playInfo.TargetObjectIDs[0];
			if (!charMgr.TryGetCtrl(casterCharModel.ObjectID, out casterCtrl))
			{
				yield break;
			}
			if (!charMgr.TryGetCtrl(targetObjID, out targetCtrl))
			{
				yield break;
			}
			CharacterModel targetModel = targetCtrl.CharacterModel;
			HexCoord2 warpTargetCoord = targetModel.CurrentCoord;
			// When the target faces +x, X-1 is behind it; otherwise X+1 is.
			if (targetModel.FrontDirection.x > 0f)
			{
				warpTargetCoord.SetCoord2(targetModel.CurrentCoord.X - 1, targetModel.CurrentCoord.Y);
			}
			else
			{
				warpTargetCoord.SetCoord2(targetModel.CurrentCoord.X + 1, targetModel.CurrentCoord.Y);
			}
			casterCtrl.WarpPosition(warpTargetCoord.ExtractPosition3());
			// The caster turns toward the target only after warping and before the animation
			// starts.
			casterCharModel.ChangeFrontDirectionForTargetPosition(targetModel.CurrentPosition);
			casterCharView.SyncFrontDirection();
			casterCharView.PlaySkillAnimation(_backStabAttackAnimationName);
			// Emphasis runs after the animation starts, which delays the damage step.
			yield return _StartSkillEmphasis(playInfo, "face_angry");
			yield return _EndSkillEmphasis(playInfo, 0.25f);
			// A dodge skips both the damage and the condition.
			if (!targetModel.IsDodgeSucceed())
			{
				DamageModel damageModel = new DamageModel(_skillStat.SkillDamage, casterCharModel);
				damageModel.SetAttackScale(_skillStat.DamageScale);
				damageModel.SetElementalType(ElementalType);
				damageModel.SetDamageType(DamageType.SkillDamage);
				_ApplyDamageModel(casterCharModel, targetModel, damageModel);
				InGameCharConditionController condCtrl = targetCtrl.ConditionController;
				// Strength is a flat value plus a share of attack: value 10, scale 0.5 and attack
				// 40 give 30.
				float affectValue = _skillStat.ConditionAffectValue + _skillStat.ConditionAffectScale * casterCharModel.AttackPoint;
				condCtrl.AddCondition(casterCharModel, ActionSkillID, _skillStat.ConditionID, _skillStat.ConditionDuration, affectValue);
			}
			else
			{
				ObjectEventManager.RaiseEvent(new ActorDodgedObjectEvent(targetModel));
			}
			// Holds the coroutine open for 0.65 s after the hit resolves.
			yield return new WaitForSeconds(0.65f);
		}

		public override void ChoiceAutoActionTarget(CharacterManager charManager, CharacterModel casterCharModel, out Vector3 groundPos, out List<string> targetObjIDs, out List<string> subTargetObjIDs)
		{
			// Auto targeting uses the caster's current target actor as the sole target and as the
			// ground position, with no sub-targets.
			groundPos = casterCharModel.TargetActorModel.CurrentPosition;
			targetObjIDs = new List<string>
			{
				casterCharModel.TargetActorModel.ObjectID
			};
			subTargetObjIDs = null;
		}
	}
}
