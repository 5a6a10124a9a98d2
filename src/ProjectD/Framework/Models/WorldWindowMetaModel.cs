using Telreto.ProjectD.Framework.Types;

namespace Telreto.ProjectD.Framework.Models
{
    /// <summary>
    /// Window meta of the world map popup: the map and battle type it shows, and the spot it
    /// highlights when IsHighlightSpot is set.
    /// </summary>
    public class WorldWindowMetaModel : WindowMetaModel
    {
        public int WorldMapIndex
        {
            get; set;
        }

        public BattleType BattleType
        {
            get; set;
        }

        public bool IsHighlightSpot
        {
            get; set;
        }

        public int HighlightedSpotIndex
        {
            get; set;
        }
    }
}
