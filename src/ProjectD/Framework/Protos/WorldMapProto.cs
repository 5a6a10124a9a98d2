/*
 * Mapped description of one world map: its index, background image name and a list of spots, each
 * spot with a type, position and icon file names. Stored values are file names, and
 * AppConfig.Instance turns them into full paths at read time, as map sprite paths for the
 * background and battle icon paths for dungeon icons. SpotInfo.DungeonIconFilePath picks the
 * normal or hard dungeon icon by battle type.
 */
using System.Collections.Generic;
using UnityEngine;
using Telreto.ObjectMapper;
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Framework.Configs;

namespace Telreto.ProjectD.Framework.Protos
{
    [Mappable]
    public class WorldMapProto
    {
        [MappingField("world_map_idx", MappingFieldOption.Required)]
        private int _worldMapIndex = 0;
        public int WorldMapIndex { get { return _worldMapIndex; } }


        [MappingField("world_map_bg", MappingFieldOption.Required)]
        private string _worldMapImageFileName = string.Empty;
        public string ImageFileName { get { return _worldMapImageFileName; } }
        /// <summary>
        /// The path is resolved on every read rather than cached, so it follows whatever
        /// GetMapSpritePath returns at the time of the call.
        /// </summary>
        public string MapImageFilePath { get { return AppConfig.Instance.GetMapSpritePath(_worldMapImageFileName); } }


        [MappingField("spots", MappingFieldOption.Optional)]
        private List<SpotInfo> _spotList = new List<SpotInfo>();
        public List<SpotInfo> SpotList { get { return _spotList; } }


        [Mappable]
        public class SpotInfo
        {
            [MappingField("spot_idx", MappingFieldOption.Required)]
            private int _spotIndex = 0;
            public int SpotIndex { get { return _spotIndex; } }

            [MappingField("spot_type", MappingFieldOption.Required)]
            private SpotType _spotType;
            public SpotType SpotType { get { return _spotType; } }

            /// <summary>
            /// Position of the spot on the map as a Unity Vector2, defaulting to the origin.
            /// </summary>
            [MappingField("spot_pos", MappingFieldOption.Required)]
            private Vector2 _spotPos = Vector2.zero;
            public Vector2 SpotPos { get { return _spotPos; } }

            [MappingField("unlocked_icon", MappingFieldOption.Optional)]
            private string _spotUnlockedIcon = string.Empty;
            public string UnlockedIconFileName { get { return _spotUnlockedIcon; } }

            [MappingField("locked_icon", MappingFieldOption.Optional)]
            private string _spotLockedIcon = string.Empty;
            public string LockedIconFileName { get { return _spotLockedIcon; } }

            [MappingField("clear_icon", MappingFieldOption.Optional)]
            private string _spotClearIcon = string.Empty;
            public string ClearIconFileName { get { return _spotClearIcon; } }

            /// <summary>
            /// The two dungeon icon names have no getters and are read only through
            /// DungeonIconFilePath.
            /// </summary>
            [MappingField("dungeon_normal_icon", MappingFieldOption.Optional)]
            private string _dungeonNormalIcon = string.Empty;

            [MappingField("dungeon_hard_icon", MappingFieldOption.Optional)]
            private string _dungeonHardIcon = string.Empty;


            /// <summary>
            /// Example: BattleType.HARD passes _dungeonHardIcon to GetBattleIconPath, while any
            /// type other than NORMAL or HARD, such as RUINS, returns an empty string without
            /// consulting AppConfig.
            /// </summary>
            public string DungeonIconFilePath(BattleType battleType)
            {
                switch( battleType )
                {
                    case BattleType.NORMAL:
                        return AppConfig.Instance.GetBattleIconPath(_dungeonNormalIcon);
                    case BattleType.HARD:
                        return AppConfig.Instance.GetBattleIconPath(_dungeonHardIcon);
                    default:
                        return string.Empty;
                }
            }
        }
    }
}
