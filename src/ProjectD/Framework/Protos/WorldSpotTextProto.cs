/*
 * Mapped text for a world-map spot or an assault phase: a required title, an optional description,
 * and optional start and win dialogue. Equals(worldIndex, spotIndex) matches spot text and
 * EqualAssault matches assault text, so callers can scan a list of these records with either key.
 */
using Telreto.ObjectMapper;
using Telreto.ProjectD.Framework.Types;

namespace Telreto.ProjectD.Framework.Protos
{
    [Mappable]
    public class WorldSpotTextProto
    {
        /// <summary>
        /// The optional indices default to 0, so a record that omits both matches Equals(0, 0).
        /// </summary>
        [MappingField("world_map_idx", MappingFieldOption.Optional)]
        private int _worldMapIndex = 0;

        [MappingField("spot_idx", MappingFieldOption.Optional)]
        private int _spotIndex = 0;

        [MappingField("assault_type", MappingFieldOption.Optional)]
        private AssaultType _assaultType;
        public AssaultType AssaultType { get { return _assaultType; } }

        [MappingField("assault_phase", MappingFieldOption.Optional)]
        private int _assaultPhase;
        public int AssaultPhase { get { return _assaultPhase; } }

        [MappingField("title", MappingFieldOption.Required)]
        private TextProto _title = null;
        /// <summary>
        /// Reads LocaleText from _title, which relies on the required title having been mapped.
        /// </summary>
        public string Title { get { return _title.LocaleText; } }

        [MappingField("description", MappingFieldOption.Optional)]
        private TextProto[] _description;
        public TextProto[] Description { get { return _description; } }

        /// <summary>
        /// The dialogue arrays stay null when absent, so callers need a null check before iterating
        /// them.
        /// </summary>
        [MappingField("dialogue_start", MappingFieldOption.Optional)]
        private TextProto[] _rawDialogueStart = null;
        public TextProto[] DialogueStart { get { return _rawDialogueStart; } }

        [MappingField("dialogue_win", MappingFieldOption.Optional)]
        private TextProto[] _rawDialogueWin = null;
        public TextProto[] DialogueWin { get { return _rawDialogueWin; } }

        public bool Equals(int worldIndex, int spotIndex)
        {
            return _worldMapIndex == worldIndex && _spotIndex == spotIndex;
        }

        public bool EqualAssault(AssaultType assaultType, int phase)
        {
            return _assaultType == assaultType && _assaultPhase == phase;
        }
    }
}
