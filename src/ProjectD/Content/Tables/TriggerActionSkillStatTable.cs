/*
 * Loads one JSON table of skill stats split into character and monster sections and returns
 * entries by skill ID as typed objects. TryLoadFile reads the text through ArchiveResourceManager
 * from the built-in table directory and fails if the text, the parse or either section is missing.
 * GetSkillStat keeps raw values and converts one on each lookup.
 */
using System.Collections.Generic;
using Telreto.ProjectD.Content.Types;
using Telreto.ProjectD.Framework;
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ObjectMapper;

namespace Telreto.ProjectD.Content.Tables
{
    public class TriggerActionSkillStatTable : StaticSingleton<TriggerActionSkillStatTable>
    {
        private Dictionary<string, object> _characterTriggerSkillStatDict = new Dictionary<string, object>();
        private Dictionary<string, object> _monsterTriggerSkillStatDict = new Dictionary<string, object>();
     
        
        public TriggerActionSkillStatTable()
        {
        }
        
        public bool TryLoadFile(string tablePath)
        {
            // load file
            string targetDataString;
            if (!ArchiveResourceManager.Instance.TryLoadText(
                    tablePath, out targetDataString, AppConfig.Instance.BuiltinTableBaseDir))
                return false;

            var loadedDataTable = JsonObjectMapper.Deserialize<Dictionary<string, Dictionary<string, object>>>(targetDataString);

            if (null == loadedDataTable)
                return false;

            // Each TryGetValue writes straight into its field, so a load that fails at the monster
            // section has already replaced the character section.
            if (!loadedDataTable.TryGetValue("character_trigger_skill_stats", out _characterTriggerSkillStatDict))
                return false;

            if (!loadedDataTable.TryGetValue("monster_trigger_skill_stats", out _monsterTriggerSkillStatDict))
                return false;

            return true;
        }
        
        public T GetSkillStat<T>(string skillID)
            where T : class
        {
            object curObject;

            // The character section is checked first, so an ID present in both resolves to the
            // character entry.
            if (_characterTriggerSkillStatDict.TryGetValue(skillID, out curObject))
                return ObjectMapperHelper.Unmarshall<T>(curObject);
            
            if (_monsterTriggerSkillStatDict.TryGetValue(skillID, out curObject))
                return ObjectMapperHelper.Unmarshall<T>(curObject);

            return null;
        }
    }
}
