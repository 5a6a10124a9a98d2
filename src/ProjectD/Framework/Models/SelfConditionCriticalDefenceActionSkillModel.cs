/*
 * Adds nothing to SelfTwoConditionActionSkillModel, so it prepares, targets and plays exactly as
 * that base does: both configured conditions are applied to the caster after its casting
 * animation.
 */
using UnityEngine;
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Factories;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Framework.Views;
using Controller = Telreto.ProjectD.Framework.Controllers.CharacterController;

namespace Telreto.ProjectD.Framework.Models
{
	public class SelfConditionCriticalDefenceActionSkillModel : SelfTwoConditionActionSkillModel
	{
		public SelfConditionCriticalDefenceActionSkillModel() : base()
		{
		}
	}
}
