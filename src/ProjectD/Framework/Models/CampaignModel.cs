/*
 * Holds a player's campaign state, filled by the object mapper from named fields: world map and
 * spot progress, a maximum rank, and clear records for each spot. Clear records sit in a two-level
 * dictionary keyed by the world map index and then the spot index, both as decimal strings.
 * GetClearInfo turns its integer arguments into those keys, and IsUnlocked treats a spot as
 * unlocked only when a record exists.
 */
using System.Collections.Generic;
using Telreto.ObjectMapper;

namespace Telreto.ProjectD.Framework.Models
{
	[Mappable]
	public class CampaignModel
	{
		[Mappable]
		protected class ProgressInfo
		{
			[MappingField("world_map_idx", MappingFieldOption.Required)]
			public int WorldMapIndex;

			[MappingField("spot_idx", MappingFieldOption.Required)]
			public int SpotProgress;
		}

		[Mappable]
		public class ClearInfo
		{
			[MappingField("rank", MappingFieldOption.Required)]
			protected int _rank;

			[MappingField("clear_count", MappingFieldOption.Optional)]
			protected int _clearCount;

			[MappingField("max_clear_count", MappingFieldOption.Optional)]
			protected int _maxClearCount;

			public int Rank
			{
				get
				{
					return _rank;
				}
			}

			public int ClearCount
			{
				get
				{
					return _clearCount;
				}
			}

			public int MaxClearCount
			{
				get
				{
					return _maxClearCount;
				}
			}
		}

		[MappingField("progress", MappingFieldOption.Required)]
		protected ProgressInfo _progressInfo;

		/// <summary>
		/// Starts at 3; the optional "max_rank" field may replace it.
		/// </summary>
		[MappingField("max_rank", MappingFieldOption.Optional)]
		protected int _maxRank = 3;

		[MappingField("campaigns", MappingFieldOption.Required)]
		protected Dictionary<string, Dictionary<string, ClearInfo>> _campaignClearInfo = new Dictionary<string, Dictionary<string, ClearInfo>>();

		/// <summary>
		/// Reads _progressInfo, so the required "progress" field must have been mapped first.
		/// </summary>
		public int WorldMapProgress
		{
			get
			{
				return _progressInfo.WorldMapIndex;
			}
		}

		public int MaxRank
		{
			get
			{
				return _maxRank;
			}
		}

		public int SpotProgress
		{
			get
			{
				return _progressInfo.SpotProgress;
			}
		}

		public bool IsUnlocked(int worldMapIndex, int spotIndex)
		{
			return GetClearInfo(worldMapIndex, spotIndex) != null;
		}

		public ClearInfo GetClearInfo(int worldMapIndex, int spotIndex)
		{
			// For example, world map 2 and spot 5 look up ["2"]["5"]. A missing key at either
			// level gives null.
			string worldMapKey = worldMapIndex.ToString();
			string spotKey = spotIndex.ToString();
			if (_campaignClearInfo.ContainsKey(worldMapKey))
			{
				if (_campaignClearInfo[worldMapKey].ContainsKey(spotKey))
				{
					return _campaignClearInfo[worldMapKey][spotKey];
				}
				return null;
			}
			return null;
		}
	}
}
