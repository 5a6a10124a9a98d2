/*
 * Stores encounter event lists keyed by encounter ID, each list made of EncounterData entries read
 * from "encounter_datas". A lookup returns either the whole list for an ID or the first entry in
 * that list whose EventType matches. EncounterData is a read-only record of the mapped event type,
 * direction settings, effect and sound. Its optional text fields default to string.Empty and its
 * optional numbers to 0.
 */
using System.Collections.Generic;
using Telreto.ObjectMapper;
using Telreto.ProjectD.Framework.Types;

namespace Telreto.ProjectD.Framework.Tables
{
    [Mappable]
    public class EncounterTable : BaseTable
    {
        /// <summary>
        /// Each encounter ID owns a list of event entries. List order decides which entry Find
        /// returns when one event type appears more than once.
        /// </summary>
        [MappingField("encounter_datas", MappingFieldOption.Required)]
        private Dictionary<string, List<EncounterData>> _encounterIDEventstDict = new Dictionary<string, List<EncounterData>>();

        public EncounterTable()
        {

        }

        /// <summary>
        /// Two-step lookup: the ID must exist, then List.Find returns the first entry with the
        /// requested event type, or null. outData stays null whenever false is returned.
        /// </summary>
        public bool TryGetEncounterData(string encounterID, EncounterEventType eventType, out EncounterData outData)
        {
            outData = null;
            if (_encounterIDEventstDict.ContainsKey(encounterID) == false)
            {
                return false;
            }

            EncounterData encounterData = _encounterIDEventstDict[encounterID].Find(m => m.EventType == eventType);

            if (encounterData == null)
            {
                return false;
            }

            outData = encounterData;
            return true;
        }

        /// <summary>
        /// Hands back the stored list itself, not a copy, so any change a caller makes to it is
        /// seen by every later lookup.
        /// </summary>
        public bool TryGetEncounterDatas(string encounterID, out List<EncounterData> outDatas)
        {
            outDatas = null;
            if (_encounterIDEventstDict.ContainsKey(encounterID) == false)
            {
                return false;
            }

            outDatas = _encounterIDEventstDict[encounterID];
            return true;
        }
    }

    /// <summary>
    /// Optional fields start at string.Empty or 0. An entry that omits them still reads as empty
    /// text and as zero amount, duration and delay.
    /// </summary>
    [Mappable]
    public class EncounterData
    {
        [MappingField("event_type", MappingFieldOption.Required)]
        private EncounterEventType _eventType;
        [MappingField("direction_type", MappingFieldOption.Required)]
        private EncounterDirectionType _directionType;
        [MappingField("direction_target", MappingFieldOption.Optional)]
        private string _directionTarget = string.Empty;
        [MappingField("direction_amount", MappingFieldOption.Optional)]
        private float _directionAmount;
        [MappingField("direction_duration", MappingFieldOption.Optional)]
        private float _directionDuration;
        [MappingField("direction_effect_id", MappingFieldOption.Optional)]
        private string _directionEffectID = string.Empty;
        [MappingField("sound_id", MappingFieldOption.Optional)]
        private string _soundID = string.Empty;
        [MappingField("sound_start_delay", MappingFieldOption.Optional)]
        private float _soundStartDelay;

        public EncounterData()
        {

        }

        /// <summary>
        /// The fields are private and have getters only, so code outside this class has no setter
        /// to change them.
        /// </summary>
        public EncounterEventType EventType { get { return _eventType; } }
        public EncounterDirectionType DirectionType { get { return _directionType; } }
        public string DirectionTarget { get { return _directionTarget; } }
        public float DirectionAmount { get { return _directionAmount; } }
        public float DirectionDuration { get { return _directionDuration; } }
        public string DirectionEffectID { get { return _directionEffectID; } }
        public string DirectionSoundID { get { return _soundID; } }
        public float SoundStartDelay { get { return _soundStartDelay; } }
    }
}
