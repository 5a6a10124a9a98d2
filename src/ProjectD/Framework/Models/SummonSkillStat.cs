/*
 * Mapped stat for summon skills. It holds a required count and two required lists, of character
 * IDs and of levels; both lists start empty, so an unmapped instance has no null lists.
 */
using System.Collections.Generic;
using Telreto.ProjectD.Framework.Types;

namespace Telreto.ProjectD.Framework.Models
{
	[Telreto.ObjectMapper.Mappable]
	public class SummonSkillStat
	{
		[Telreto.ObjectMapper.MappingField( "summon_count", Telreto.ObjectMapper.MappingFieldOption.Required )]
		public int					SummonCount;
		[Telreto.ObjectMapper.MappingField( "summon_character_ids", Telreto.ObjectMapper.MappingFieldOption.Required )]
		public List<string>			SummonCharIDs = new List<string>();
		[Telreto.ObjectMapper.MappingField( "summon_character_lvs", Telreto.ObjectMapper.MappingFieldOption.Required )]
		public List<int>			SummonCharLvs = new List<int>();
	}
}
