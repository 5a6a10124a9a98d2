/*
 * Loads default attack protos from JSON parsed by MiniJson into nested dictionaries. It reads the
 * "default_attacks" array, unmarshals each entry into a DefaultAttackProto, appends it to a list,
 * and then builds an ID-keyed dictionary from that list for lookups. Loading returns false at the
 * first malformed entry.
 */
using System.Collections.Generic;
using UnityEngine;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Configs;
using Telreto.ObjectMapper;
using Telreto.ProjectD.Content.Protos;

namespace Telreto.ProjectD.Content.Tables
{
    public class DefaultAttackTable : StaticSingleton<DefaultAttackTable>
    {
        #region FIELD
        Dictionary<string, DefaultAttackProto> _defaultAttackIDProtoDict = new();
        List<DefaultAttackProto> _defaultAttackProtos = new(); //dict 대신에 이걸 리스트로.
        #endregion

        #region METHOD
        /// <summary>
        /// The top-level key whose value must be the array of attack entries.
        /// </summary>
        static readonly string SKILLS_EXTERIOR = "default_attacks";
        /// <summary>
        /// Each entry must contain this key as a string to be accepted.
        /// </summary>
        static readonly string SKILL_ID = "default_attack_id";

        public bool TryLoadFile(string tablePath)
        {
            if (BehaviourSingleton<ArchiveResourceManager>.Instance.TryLoadText(tablePath,
                    out var objString,
                    AppConfig.Instance.BuiltinTableBaseDir) == false)
                return false;

            var tableDict = MiniJson.Deserialize(objString) as Dictionary<string, object>;
            if (tableDict == null)
                return false;

            // On failure, protos appended before the bad entry stay in the list, but the
            // dictionary is not built, so lookups miss them.
            if (_TryUnmarshall(tableDict) == false)
                return false;
            _MakePrimaryDict();
            return true;
        }

        /// <summary>
        /// Each entry must be a dictionary with a string default_attack_id. That value is only
        /// checked for presence here; the dictionary key comes later from the proto's own
        /// DefaultAttackID.
        /// </summary>
        bool _TryUnmarshall(Dictionary<string, object> tableDict)
        {
            if (CollectionHelper.TryGetValue(tableDict, SKILLS_EXTERIOR, out List<object> dataDicts) == false)
                return false;

            var spawnIndex = 0;
            foreach (var dataDictObj in dataDicts)
            {
                var dataDict = dataDictObj as Dictionary<string, object>;
                if (dataDict == null)
                    return false;
            
                if (CollectionHelper.TryGetValue(dataDict, SKILL_ID, out string key) == false)
                    return false;

                var protoData = ObjectMapperHelper.Unmarshall<DefaultAttackProto>(dataDict);
                if (protoData == null)
                    return false;

                _defaultAttackProtos.Add(protoData);
                spawnIndex++;
            }

            return true;
        }

        /// <summary>
        /// The list and dictionary are never cleared, so a duplicate ID in a file or a second load
        /// makes Add throw.
        /// </summary>
        void _MakePrimaryDict()
        {
            foreach (var protoData in _defaultAttackProtos)
                _defaultAttackIDProtoDict.Add(protoData.DefaultAttackID, protoData);
        }

        /// <summary>
        /// Returns false with a null proto when the ID is unknown.
        /// </summary>
        public bool TryGetDefaultAttackProto(string skillID, out DefaultAttackProto outDefaultAttackProto)
        {
            if (_defaultAttackIDProtoDict.TryGetValue(skillID, out outDefaultAttackProto) == false)
            {
                outDefaultAttackProto = null;
                return false;
            }
            return true;
        }
        #endregion
    }
}
