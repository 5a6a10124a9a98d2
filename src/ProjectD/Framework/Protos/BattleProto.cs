/*
 * Holds one battle's mapped setup: the map theme and pattern, the world map and spot position,
 * assault data, entry AP cost, enemy lineup and rewards. The battle type is not part of the mapped
 * data and is supplied later through TryPrepare. The title, description and text lookups read the
 * text table. They use the world map and spot indices for normal and hard battles, and the assault
 * type and phase for ruins and colony battles. Other battle types fall back to defaults. The
 * nested EnemyInfo and RewardInfo classes can be overwritten in code after mapping.
 */
using System.Collections.Generic;
using Telreto.ObjectMapper;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Tables;
namespace Telreto.ProjectD.Framework.Protos
{
    [Mappable]
    public class BattleProto
    {
        public BattleProto() { }

        // Common Fields
        [MappingField("battle_id", MappingFieldOption.Required)]
        protected string _battleID = string.Empty;
        [MappingField("theme_id", MappingFieldOption.Required)]
        protected string _mapThemeID = string.Empty;
        [MappingField("world_map_idx", MappingFieldOption.Optional)]
        protected int _worldMapIndex = 0;
        [MappingField("spot_idx", MappingFieldOption.Optional)]
        protected int _spotIndex = 0;                                  // 0이면 보스 스팟
        [MappingField("assault_type", MappingFieldOption.Optional)]
        private AssaultType _assaultType;
        /// <summary>
        /// Mapped from "assault_difficult" but exposed as AssaultPhase. Together with the assault
        /// type, it keys the text lookup for ruins and colony battles.
        /// </summary>
        [MappingField("assault_difficult", MappingFieldOption.Optional)]
        private int _assaultPhase = 0;      
        [MappingField("entrance_ap", MappingFieldOption.Required)]
        protected int _entranceAP = 0;
        [MappingField("dialog_id", MappingFieldOption.Optional)]
        protected string _dialogID = string.Empty;
        [MappingField("enemies", MappingFieldOption.Required)]
        protected List<EnemyInfo> _enemies = new List<EnemyInfo>();
        [MappingField("reward_info", MappingFieldOption.Optional)]
        protected RewardInfo _rewardInfo = null;

        [MappingField("map_pattern_id", MappingFieldOption.Required)]
        protected string _mapPatternID = string.Empty;

        [MappingField("ui_boss_animation", MappingFieldOption.Optional)]
        protected string _uiBossAnimation = string.Empty;

        /// <summary>
        /// Has no mapping attribute. It keeps the enum's default value until TryPrepare assigns it.
        /// </summary>
        protected BattleType _battleType;

        public string BattleID { get { return _battleID; } }
        public int WorldMapIndex { get { return _worldMapIndex; } }
        public int SpotIndex { get { return _spotIndex; } }
        public AssaultType AssaultType { get { return _assaultType; } }
        public int AssaultPhase { get { return _assaultPhase; } }
        public string MapThemeID { get { return _mapThemeID; } }
        public int EntranceAP { get { return _entranceAP; } }
        public List<EnemyInfo> Enemies { get { return _enemies; } }
        public string MapPatternID { get { return _mapPatternID; } }
        public string DialogID { get { return _dialogID; } }
        public BattleType BattleType { get { return _battleType; } }
        /// <summary>
        /// True only when a dialog ID was mapped with at least one character.
        /// </summary>
        public bool HasDialog { get { return !string.IsNullOrEmpty(_dialogID); } }

        public RewardInfo BattleReward { get { return _rewardInfo; } }
        public List<string> RewardItems { get { return _rewardInfo.RewardItems; } }
        public string BattleInfoBossAnimationName { get { return _uiBossAnimation; } }

        // 전투 타입별로 이름 다른 것 처리 
        public virtual string GetBattleTitle()
        {
            // Picks the text source by battle type. The matching text entry's title replaces the
            // default name.
            WorldSpotTextProto textProto;
            // The battle ID is the fallback name. It is returned when the text lookup fails, or
            // when the battle type is not one of the four handled below.
            string name = _battleID;
            var textTable = BehaviourSingleton<TableManager>.Instance.TextTable;
            switch (_battleType)
            {
                case BattleType.NORMAL:
                case BattleType.HARD:
                    // Normal and hard battles share one text entry per world map and spot pair.
                    if(textTable.TryGetWorldSpotText(_worldMapIndex, _spotIndex, out textProto))
                    {
                        name = textProto.Title;
                    }
                    break;
                case BattleType.RUINS:
                case BattleType.COLONY:
                    // Ruins and colony battles are looked up by assault type and phase. Both
                    // lookups return the same text proto type.
                    if (textTable.TryGetAssaultTextProto(_assaultType, _assaultPhase, out textProto))
                    {
                        name = textProto.Title;
                    }
                    break;
            }

            return name;
        }

        // 전투 타입별로 이름 다른 것 처리 
        public virtual TextProto[] GetBattleDescription()
        {
            WorldSpotTextProto textProto;

            // Stays null when no text entry matches or the battle type is not handled, so callers
            // receive null.
            TextProto[] description = null;
            var textTable = BehaviourSingleton<TableManager>.Instance.TextTable;
            switch (_battleType)
            {
                case BattleType.NORMAL:
                case BattleType.HARD:
                    if (textTable.TryGetWorldSpotText(_worldMapIndex, _spotIndex, out textProto))
                    {
                        description = textProto.Description;
                    }
                    break;
                case BattleType.RUINS:
                case BattleType.COLONY:
                    if (textTable.TryGetAssaultTextProto(_assaultType, _assaultPhase, out textProto))
                    {
                        description = textProto.Description;
                    }
                    break;
            }

            return description;
        }

        // 전투 스팟 텍스트 프로토 얻기
        public WorldSpotTextProto GetBattleTextProto()
        {
            // Uses the same type-based choice as the title and description. For a battle type
            // outside the switch, the initial null is returned.
            WorldSpotTextProto spotTextProto = null;
            var textTable = BehaviourSingleton<TableManager>.Instance.TextTable;
            switch (_battleType)
            {
                case BattleType.NORMAL:
                case BattleType.HARD:
                    if (textTable.TryGetWorldSpotText(_worldMapIndex, _spotIndex, out spotTextProto))
                        return spotTextProto;
                    break;
                case BattleType.RUINS:
                case BattleType.COLONY:
                    if (textTable.TryGetAssaultTextProto(_assaultType, _assaultPhase, out spotTextProto))
                        return spotTextProto;
                    break;
            }

            return spotTextProto;
        }

        // 지역맵 배경 스프라이트
        public string WorldMapBgSpritePath
        {
            get
            {
                // The index must be below the list count. For example, with three backgrounds
                // configured, index 3 yields an empty string instead of a path.
                if (AppConfig.Instance.BattleBG.Count > WorldMapIndex)
                    return AppConfig.Instance.BattleBG[WorldMapIndex];

                return string.Empty;
            }
        }

        // 지역맵 이름
        public string WorldMapName
        {
            get
            {
                // Resolved on every read from the text table by world map index.
                var textTable = BehaviourSingleton<TableManager>.Instance.TextTable;
                string worldName;
                if(textTable.TryGetWorldMapTitle(WorldMapIndex, out worldName))
                {
                    return worldName;
                }

                // On a missing title, returns a visible placeholder such as "NOT_FOUND_WORLD 2
                // NAME" for index 2 rather than an empty string.
                return string.Format("NOT_FOUND_WORLD {0} NAME", WorldMapIndex);
            }
        }

        /// <summary>
        /// Only stores the battle type and always returns true. The title, description and text
        /// lookups depend on it, so call it before them.
        /// </summary>
        public bool TryPrepare(BattleType battleType)
        {
            _battleType = battleType;
            return true;
        }

        // 배치할 몬스터 스펙
        [Mappable]
        public class EnemyInfo
        {
            /// <summary>
            /// One enemy placement. Only the slot and the boss flag are required in data, so the
            /// other stats can be filled later through SetEnemyInfo.
            /// </summary>
            public EnemyInfo() { }

            [MappingField("enemy_slot", MappingFieldOption.Required)]
            protected string _enemySlot = string.Empty;
            [MappingField("char_id", MappingFieldOption.Optional)]
            protected string _charID = string.Empty;
            [MappingField("level", MappingFieldOption.Optional)]
            protected int _level = 0;
            [MappingField("rank", MappingFieldOption.Optional)]
            protected int _rank = 0;
            [MappingField("star", MappingFieldOption.Optional)]
            protected int _star = 0;
            [MappingField("boss", MappingFieldOption.Required)]
            protected bool _isBoss = false;
            [MappingField("typical", MappingFieldOption.Optional)]
            protected bool _isTypical = false;               // 대표 몬스터
            /// <summary>
            /// Defaults to 1 when the data gives no weight.
            /// </summary>
            [MappingField("gold_weight", MappingFieldOption.Optional)]
            protected int _goldWeight = 1;

            /// <summary>
            /// Overwrites the character and its level, rank and star. The slot, boss, typical and
            /// gold weight values keep their mapped values.
            /// </summary>
            public void SetEnemyInfo(string charId, int level, int rank, int star)
            {
                _charID = charId;
                _level = level;
                _rank = rank;
                _star = star;
            }

            public string EnemySlot { get { return _enemySlot; } }
            public string CharID { get { return _charID; } }
            public int Level { get { return _level; } }
            public int Rank { get { return _rank; } }
            public int Star { get { return _star; } }
            public bool IsBoss { get { return _isBoss; } }
            public bool IsTypical { get { return _isTypical; } }
            public int GoldWeight { get { return _goldWeight; } }
        }

        [Mappable]
        public class RewardInfo
        {
            /// <summary>
            /// Reward data for a battle. Every field is optional, so a partial reward entry still
            /// maps.
            /// </summary>
            public RewardInfo() { }

            /// <summary>
            /// Replaces the money and item list. The list reference is stored as given. The reward
            /// type and adventurer experience are left unchanged.
            /// </summary>
            public void SetRewardInfo(int rewardMoney, List<string> rewardItems)
            {
                _rewardMoney = rewardMoney;
                _rewardItems = rewardItems;
            }

            [MappingField("type", MappingFieldOption.Optional)]
            protected string _rewardType;
            [MappingField("reward_money", MappingFieldOption.Optional)]
            protected int _rewardMoney = 0;
            [MappingField("reward_adventurer_exp", MappingFieldOption.Optional)]
            protected int _rewardAdventureExp = 0;
            [MappingField("rewards", MappingFieldOption.Optional)]
            protected List<string> _rewardItems = new List<string>();

            public string RewardType { get { return _rewardType; } }
            public int RewardMoney { get { return _rewardMoney; } }
            public int RewardAdventurerExp { get { return _rewardAdventureExp; } }
            public List<string> RewardItems { get { return _rewardItems; } }
        }

    }
}
