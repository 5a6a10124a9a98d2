using Telreto.ObjectMapper;
namespace Telreto.ProjectD.Framework.Configs {

	[Mappable]
	public class LightningRodSkillStat {
		// 번개와 낙뢰가 패시브 방식으로 1타 2타로 분리되어 있음. 낙뢰에만 상태이상 부여
		[MappingField("condition_duration", MappingFieldOption.Required)]
		public float ConditionDuration;              // [필수] 부여 시간
		/// <summary>
		/// The first hit applies no condition; only the second hit uses ConditionDuration.
		/// </summary>
		[MappingField("first_skill_damage", MappingFieldOption.Required)]
		public float FirstSkillDamage;                // [필수] 1타 기본 데미지 (번개)
		[MappingField("first_damage_scale", MappingFieldOption.Required)]
		public float FirstDamageScale;                // [필수] 1타 최대 체력에 의한 스케일 (최대 체력 100%, 스킬 대미지 50% => 기본 50% + 최대 체력의 25% = 75% 대미지)
		[MappingField("second_skill_damage", MappingFieldOption.Required)]
		public float SecondSkillDamage;              // [필수] 2타 기본 데미지 (낙뢰)
		/// <summary>
		/// Uses the same max-health rule as the first hit, e.g. second_skill_damage 50% with full
		/// health adds 25% for 75% total.
		/// </summary>
		[MappingField("second_damage_scale", MappingFieldOption.Required)]
		public float SecondDamageScale;              // [필수] 2타 최대 체력에 의한 스케일 (번개와 동일)
   }
}
