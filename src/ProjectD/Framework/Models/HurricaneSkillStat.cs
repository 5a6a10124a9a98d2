/*
 * Declares a mappable record of five values read by key from skill data: a required cancel flag,
 * an optional stun duration, and the required damage, damage scale and integer tick count.
 */
using Telreto.ObjectMapper;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Framework.Views;
using UnityEngine;
using Telreto.ProjectD.Framework.Controllers;

namespace Telreto.ProjectD.Framework.Models
{
	[Mappable]
	public class HurricaneSkillStat {
		[MappingField("is_skill_cancelable", MappingFieldOption.Required)]
		public bool IsSkillCancelable;
		[MappingField("stun_duration", MappingFieldOption.Optional)]
		public float StunDuration;

		[MappingField("skill_damage", MappingFieldOption.Required)] 
		public float SkillDamage;
		[MappingField("damage_scale", MappingFieldOption.Required)] 
		public float DamageScale;
		[MappingField("damage_tick", MappingFieldOption.Required)] 
		public int DamageTicks;
	}
}
