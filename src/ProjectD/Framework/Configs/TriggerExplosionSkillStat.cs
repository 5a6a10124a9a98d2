using Telreto.ObjectMapper;

namespace Telreto.ProjectD.Framework.Configs {

	/// <summary>
	/// Both fields are required; the damage rule matches the other skill stats.
	/// </summary>
	[Mappable]
	public class TriggerExplosionSkillStat {
		[MappingField("skill_damage", MappingFieldOption.Required)]
		public float SkillDamage;                  // [필수] 기본 데미지
		[MappingField("damage_scale", MappingFieldOption.Required)]
		public float DamageScale;                  // [필수] 최대 체력에 의한 스케일 (최대 체력 100%, 스킬 대미지 50% => 기본 50% + 최대 체력의 25% = 75% 대미지)
	}
}
