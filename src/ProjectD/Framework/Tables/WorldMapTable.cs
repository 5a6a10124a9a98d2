/*
 * Maps world map definitions from the world_maps section into a list addressed by map index, and
 * resolves spots by their index within a map's SpotList. Spot lookups and the last-spot check go
 * through TryGetProto, so an unknown map makes them return false.
 */
using System;
using System.Collections.Generic;
using Telreto.ObjectMapper;
using Telreto.ProjectD.Framework.Protos;

namespace Telreto.ProjectD.Framework.Tables
{
    [Mappable]
    public class WorldMapTable : BaseTable
    {
		#region FIELD_C
		[MappingField("world_maps", MappingFieldOption.Required)]
		List<WorldMapProto> _worldMapProtos = new List<WorldMapProto>();
		#endregion

		public WorldMapTable() : base()
        {
        }

		public bool TryGetProto(int worldMapIndex, out WorldMapProto outWorldMapProto)
		{
			// Indices at or past the list's Count fail with a null proto.
			if(worldMapIndex < _worldMapProtos.Count)
			{
				outWorldMapProto = _worldMapProtos[worldMapIndex];
				return true;
			}
			
			outWorldMapProto = null;
			return false;
		}
		
		public bool TryGetSpotInfo(int worldMapIndex, int spotIndex, out WorldMapProto.SpotInfo outSpotInfo)
		{
            WorldMapProto worldMapProto = null;
            outSpotInfo = null;
			if(TryGetProto(worldMapIndex, out worldMapProto))
			{
				if ( spotIndex < worldMapProto.SpotList.Count )
				{
					outSpotInfo = worldMapProto.SpotList[spotIndex];
					return true;
				}
				
				return false;
			}

			return false;
		}

		public bool CheckLastSpot(int worldMapIndex, int spotIndex)
		{
			WorldMapProto worldMapProto = null;
			if (TryGetProto(worldMapIndex, out worldMapProto))
			{
				// True only for the final spot: with 5 spots, index 4 gives 4 + 1 == 5.
				if ( spotIndex + 1 == worldMapProto.SpotList.Count)
				{
					return true;
				}

				return false;
			}
			
			return false;
		}
    }
}
