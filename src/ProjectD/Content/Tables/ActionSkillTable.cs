/*
 * Keeps action skill protos keyed by ID, loaded from a JSON text resource through the object
 * mapper. TryLoadFile replaces the whole dictionary and then asks each proto to prepare itself.
 * Lookups go through TryGetActionSkillProto.
 */
using System.Collections.Generic;
using Telreto.ObjectMapper;
using Telreto.ProjectD.Framework.Configs;
using UnityEngine;
using Telreto.ProjectD.Framework.Protos;

namespace Telreto.ProjectD.Content.Tables
{
    [Mappable]
    public class ActionSkillTable : StaticSingleton<ActionSkillTable>
    {
        [MappingField("action_skill_table", MappingFieldOption.Optional)]
        private Dictionary<string, ActionSkillProto> _actionSkillDict = new();

        #region METHOD
        public bool TryLoadFile(string tablePath)
        {
            // The path is resolved against the built-in table base directory; if the read fails,
            // the existing dictionary is left untouched.
            if (BehaviourSingleton<ArchiveResourceManager>.Instance.TryLoadText(tablePath,
                    out var objString,
                    AppConfig.Instance.BuiltinTableBaseDir) == false)
                return false;

            // The dictionary is replaced before validation, so a null result leaves it null;
            // TryGetActionSkillProto guards against that.
            _actionSkillDict = JsonObjectMapper.Deserialize<Dictionary<string, ActionSkillProto>>(objString);
            if (_actionSkillDict == null)
                return false;

            // Loading stops at the first proto whose TryPrepare fails, but the new dictionary
            // stays in place, unprepared protos included.
            foreach (var proto in _actionSkillDict.Values)
            {
                if (!proto.TryPrepare())
                    return false;
            }

            return true;
        }

        public bool TryGetActionSkillProto(string actionSkillID, out ActionSkillProto actionSkillProto)
        {
            if (_actionSkillDict == null)
            {
                actionSkillProto = null;
                return false;
            }

            return _actionSkillDict.TryGetValue(actionSkillID, out actionSkillProto);
        }
        #endregion
    }
}
