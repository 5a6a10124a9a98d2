using Telreto.ObjectMapper;

namespace Telreto.ProjectD.Framework.Configs {

	[Mappable]
	public class DivisionSkillStat {
		[MappingField("division_character_id", MappingFieldOption.Required)]
		public string DivisionCharID = string.Empty;            // [필수] 분신 대상 캐릭터 ID
		[MappingField("division_character_level", MappingFieldOption.Required)]
		public int DivisionCharLv;                               // [필수] 분신 대상 캐릭터 레벨
		/// <summary>
		/// The number of copies made; zero means none.
		/// </summary>
		[MappingField("division_count", MappingFieldOption.Required)]
		public int DivisionCount;                               // [필수] 분신 수
   }
}
