/*
 * Runs a single-target skill that bashes the target, spawns an explosion effect on it, and a
 * second later deals a separate explosion hit. Each damage step rolls its own dodge, so the target
 * may take either hit, both or neither.
 */
using System.Collections;
using System.Collections.Generic;
using Telreto.ObjectMapper;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Views;
using UnityEngine;
using CharacterController = Telreto.ProjectD.Framework.Controllers.CharacterController;

namespace Telreto.ProjectD.Framework.Models
{
	/// <summary>
	/// These initial values are used when TryPrepare cannot load the stat and creates a fresh
	/// instance.
	/// </summary>
	[Mappable]
	public class BashExplosionSkillStat
	{
		[MappingField("skill_damage", MappingFieldOption.Required)]
		public float SkillDamage = 50f;

		[MappingField("attack_scale", MappingFieldOption.Required)]
		public float AttackScale = 0.3f;

		[MappingField("explosion_damage", MappingFieldOption.Required)]
		public float ExplosionDamage = 100f;

		[MappingField("explosion_scale", MappingFieldOption.Required)]
		public float ExplosionAttackScale = 0.5f;
	}

	public class BashExplosionActionSkillModel : ActionSkillModel
	{
		protected BashExplosionSkillStat _skillStat;

		private string _bashAnimationName = string.Empty;

		private string _explosionEffectID = string.Empty;

		public override bool TryPrepare()
		{
			if (!_TryGetSkillStat<BashExplosionSkillStat>(out _skillStat))
			{
				_skillStat = new BashExplosionSkillStat();
				return false;
			}
			SearchInfo.IsSingleTarget = true;
			if (!_TryGetSkillTypeData("bash_animation_name", out _bashAnimationName))
			{
				return false;
			}
			if (!_TryGetSkillTypeEffectID("explosion_effect_id", out _explosionEffectID))
			{
				return false;
			}
			return base.TryPrepare();
		}

		protected override global::System.Collections.IEnumerator _OnPlayActionSkill(ActionSkillPlayInfo playInfo)
		{
			if (playInfo.TargetObjectIDs.Count <= 0)
			{
				yield break;
			}
			CharacterModel casterCharModel = playInfo.CharModel;
			CharacterView casterCharView = playInfo.CharView;
			CharacterManager charMgr = playInfo.WorldStageControllable.CharacterManager;
			string targetObjID = playInfo.TargetObjectIDs[0];
			CharacterModel targetModel = null;
			CharacterController targetCtrl;
			if (charMgr.TryGetCtrl(targetObjID, out targetCtrl))
			{
				targetModel = targetCtrl.CharacterModel;
			}
			if (targetModel == null)
			{
				yield break;
			}
			// Binds the resolved target's actor model to the caster before the animation plays.
			casterCharModel.BindTargetActorModel(targetCtrl.ActorModel);
			casterCharView.PlaySkillAnimation(_bashAnimationName);
			ObjectEventManager.RaiseEvent(new CreateActorEffectObjectEvent(_skillStartingEffectID, _CharModel.ObjectID));
			yield return _StartSkillEmphasis(playInfo, "main_angry");
			yield return _EndSkillEmphasis(playInfo, 0.3f);
			// Without a stat block the animation and emphasis still play, but no damage or
			// explosion follows.
			if (_skillStat != null)
			{
				if (!targetModel.IsDodgeSucceed())
				{
					_ApplyDamageModel(casterCharModel, targetModel, _skillStat.SkillDamage, _skillStat.AttackScale);
				}
				else
				{
					ObjectEventManager.RaiseEvent(new ActorDodgedObjectEvent(targetModel));
				}
				// The explosion effect spawns at the target's position whether or not the bash was
				// dodged.
				ObjectEventManager.RaiseEvent(new CreateEffectObjectEvent(_explosionEffectID, targetModel.CurrentPosition, 0f));
				yield return new WaitForSeconds(1f);
				if (!targetModel.IsDodgeSucceed())
				{
					_ApplyDamageModel(casterCharModel, targetModel, _skillStat.ExplosionDamage, _skillStat.ExplosionAttackScale);
				}
				else
				{
					ObjectEventManager.RaiseEvent(new ActorDodgedObjectEvent(targetModel));
				}
			}
		}
	}
}
