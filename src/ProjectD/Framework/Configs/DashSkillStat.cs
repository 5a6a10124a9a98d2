using Telreto.ObjectMapper;

namespace Telreto.ProjectD.Framework.Configs {

	/// <summary>
	/// All three fields are required, so a row missing any of these keys is not mapped.
	/// </summary>
	[Mappable]
	public class DashSkillStat {
		[MappingField("skill_damage", MappingFieldOption.Required)]
		public float SkillDamage;                   // [필수] 기본 데미지
		/// <summary>
		/// The worked case in the field comment adds the two parts: 50% base damage plus 50% scale
		/// of a 50% max-health ratio gives 50% + 25% = 75%.
		/// </summary>
		[MappingField("damage_scale", MappingFieldOption.Required)]
		public float DamageScale;                   // [필수] 최대 체력에 의한 스케일 (최대 체력 100%, 스킬 대미지 50% => 기본 50% + 최대 체력의 25% = 75% 대미지)
		[MappingField("condition_duration", MappingFieldOption.Required)]
		public float ConditionDuration;             // [필수] 부여 시간
	}
}
