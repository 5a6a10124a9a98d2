/*
 * Loads condition protos from a JSON text resource. The "conditions" array is mapped into
 * ConditionData, and each proto is then indexed by ConditionID in a dictionary that serves every
 * lookup. The dictionary is filled only after deserialization succeeds.
 */
using System.Collections.Generic;
using UnityEngine;
using Telreto.ProjectD.Content.Protos;
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Framework.Configs;
using Telreto.ObjectMapper;

namespace Telreto.ProjectD.Content.Tables
{
    [Mappable]
    public class ConditionData
    {
        #region FIELD
        [MappingField("conditions", MappingFieldOption.Required)]
        public ConditionProto[] ConditionProtos;
        #endregion // FIELD
    }

    public class ConditionTable : StaticSingleton<ConditionTable>
    {
        #region FIELD
        /// <summary>
        /// Keeps the raw deserialized data that _MakePrimaryDict reads from.
        /// </summary>
        ConditionData _conditionData;
        Dictionary<string, ConditionProto> _conditionProtoDict = new();
        #endregion // FIELD

        #region METHOD
        public bool TryLoadFile(string tablePath)
        {
            if (BehaviourSingleton<ArchiveResourceManager>.Instance.TryLoadText(tablePath,
                    out var objString,
                    AppConfig.Instance.BuiltinTableBaseDir) == false)
                return false;

            _conditionData = JsonObjectMapper.Deserialize<ConditionData>(objString);
            if (_conditionData == null)
                return false;
            _MakePrimaryDict();
            return true;
        }

        /// <summary>
        /// Dictionary.Add throws on a duplicate ConditionID. The dictionary is never cleared, so
        /// IDs must be unique within a file and across repeated loads.
        /// </summary>
        void _MakePrimaryDict()
        {
            foreach (var protoData in _conditionData.ConditionProtos)
                _conditionProtoDict.Add(protoData.ConditionID, protoData);
        }

        /// <summary>
        /// Returns false with a null proto for an unknown ID.
        /// </summary>
        public bool TryGetConditionProto(string conditionID, out ConditionProto outConditionProto)
        {
            return _conditionProtoDict.TryGetValue(conditionID, out outConditionProto);
        }
        #endregion // METHOD
    }
}
