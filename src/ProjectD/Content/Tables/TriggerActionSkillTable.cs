/*
 * Loads a JSON map from trigger action ID to TriggerActionSkillProto and answers lookups by ID.
 * TryLoadFile replaces the whole map with the parsed result, so a later load drops earlier
 * entries.
 */
using UnityEngine;
using System.Collections.Generic;
using Telreto.ProjectD.Framework;
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ObjectMapper;

namespace Telreto.ProjectD.Content.Tables
{
    public class TriggerActionSkillTable : StaticSingleton<TriggerActionSkillTable>
    {
        private Dictionary<string, TriggerActionSkillProto> _triggerSkillDict = new Dictionary<string, TriggerActionSkillProto>();
        
        public TriggerActionSkillTable()
        {
        }
        
        public bool TryLoadFile(string tablePath)
        {
            // load file
            string targetDataString;
            if (!ArchiveResourceManager.Instance.TryLoadText(
                tablePath, out targetDataString, AppConfig.Instance.BuiltinTableBaseDir))
                return false;

            _triggerSkillDict = JsonObjectMapper.Deserialize<Dictionary<string, TriggerActionSkillProto>>(targetDataString);    

            // A null parse result leaves the field null; TryGetTriggerActionSkillProto checks for
            // that and reports not found.
            if (null == _triggerSkillDict)
                return false;
            
            return true;
        }

        public bool TryGetTriggerActionSkillProto(string triggerActionID, out TriggerActionSkillProto triggerActionProto)
        {
            if (null == _triggerSkillDict)
            {
                triggerActionProto = null;
                return false;
            }
            
            return _triggerSkillDict.TryGetValue(triggerActionID, out triggerActionProto);
        }
    }
}
