/*
 * Holds one assault mode definition from data: its type, icon, the days it opens, the character
 * IDs allowed and a list of phases. Each phase names its own assault ID, the battle it starts and
 * its account level value. The icon name is turned into a full path through the app config on each
 * read.
 */
using System.Collections.Generic;
using Telreto.ObjectMapper;
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Types;

namespace Telreto.ProjectD.Framework.Protos
{

    [Mappable]
    public class AssaultProto
    {
        public AssaultProto() { }

        [MappingField("assault_type", MappingFieldOption.Required)]
        private AssaultType _assaultType;
        /// <summary>
        /// Used when the data has no "icon_name" entry, so IconPath still resolves to a path.
        /// </summary>
        [MappingField("icon_name", MappingFieldOption.Optional)]
        private string _iconName = "expedition_guid_00";
        [MappingField("phases", MappingFieldOption.Required)]
        private List<AssaultPhaseData> _phases = new List<AssaultPhaseData>();
        [MappingField("days", MappingFieldOption.Required)]
        private List<DAY> _openDays = new List<DAY>();
        /// <summary>
        /// Optional, so an assault with no entry keeps an empty list rather than null.
        /// </summary>
        [MappingField("alble_char_ids", MappingFieldOption.Optional)]
        private List<string> _ableCharIDs = new List<string>();

        public AssaultType AssaultType { get { return _assaultType; } }
        /// <summary>
        /// Computed on each access from the current app config rather than stored.
        /// </summary>
        public string IconPath { get { return AppConfig.Instance.GetAssaultIconPath(_iconName); } }
        public List<AssaultPhaseData> AssaultPhases { get { return _phases; } }
        public List<string> AbleCharIDs { get { return _ableCharIDs; } }
        public List<DAY> OpenDays { get { return _openDays; } }

        [Mappable]
        public class AssaultPhaseData
        {
            /// <summary>
            /// One entry of the "phases" list. It ties a phase number to the assault ID, the battle
            /// ID and the account level listed for that phase.
            /// </summary>
            public AssaultPhaseData() { }

            [MappingField("phase", MappingFieldOption.Required)]
            private int _phase;
            [MappingField("assault_id" , MappingFieldOption.Required)]
            private string _assaultID = string.Empty;
            [MappingField("battle_id", MappingFieldOption.Required)]
            private string _battleID = string.Empty;
            [MappingField("account_level", MappingFieldOption.Required)]
            private int _accountLevel = 0;

            public int AssaultPhase { get { return _phase; } }
            public string AssaultID { get { return _assaultID; } }
            public string BattleID { get { return _battleID; } }
            public int AccountLevel { get { return _accountLevel; } }
        }
    }
}
