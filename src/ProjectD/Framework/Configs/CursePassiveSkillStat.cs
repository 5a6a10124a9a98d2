using Telreto.ObjectMapper;

namespace Telreto.ProjectD.Framework.Configs {

	[Mappable]
	public class CursePassiveSkillStat {
		[MappingField("curse_dot_damage", MappingFieldOption.Required)]
		public float CurseDamage;              // [필수] 저주 데미지
		[MappingField("curse_duration", MappingFieldOption.Required)]
		public float CurseDuration = 2f;      // [필수] 저주 부여 시간
		}
}
