/*
 * Holds one action skill's mapped definition: its type, element, effect and projectile IDs, skill
 * point change, casting range and icon. Call TryPrepare after mapping. It looks up the action type
 * in the table manager's action type table and keeps the raw per-type data dictionary that comes
 * back. GetSkillTypeData and TryGetSkillTypeData then read entries from that dictionary by key.
 * Each read converts the entry into the caller's mapped class through the object mapper.
 */
using System.Collections.Generic;
using UnityEngine;
using Telreto.ObjectMapper;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Tables;

namespace Telreto.ProjectD.Framework.Protos
{
    [Mappable]
    public class ActionSkillProto
    {
        public ActionSkillProto() { }

        [MappingField("action_skill_id", MappingFieldOption.Required)]
        private string _actionSkillID = string.Empty;
        [MappingField("action_type_id", MappingFieldOption.Required)]
        private ActionSkillType _actionType;
        [MappingField("skill_starting_effect_id", MappingFieldOption.Optional)]
        private string _skillStartingEffectID = string.Empty;
        [MappingField("element_type", MappingFieldOption.Optional)]
        private ElementalType _elementalType;
        [MappingField("weapon_effect_ids", MappingFieldOption.Optional)]
        private List<string> _weaponEffectIDs = new List<string>();
        [MappingField("projectile_ids", MappingFieldOption.Optional)]
        private List<string> _projectileIDs = new List<string>();
        [MappingField("hit_effect_id", MappingFieldOption.Optional)]
        private string _hitEffectID = string.Empty;
        [MappingField("sp_delta", MappingFieldOption.Optional)]
        private int _spDelta = 0;
        [MappingField("casting_range", MappingFieldOption.Optional)]
        private int _castingRange = 0;
        [MappingField("icon_file_name", MappingFieldOption.Optional)]
        private string _iconFileName = string.Empty;

        // 실행에 톡별한 데이터 세트
        private Dictionary<string, object> _skillTypeDataDict = new Dictionary<string, object>();

        /// <summary>
        /// Fills the per-type data dictionary from the action type table, keyed by this skill's
        /// mapped action type. It returns false when the table has no entry for that type.
        /// </summary>
        public bool TryPrepare()
        {
            var actionSkillDataTable = BehaviourSingleton<TableManager>.Instance.ActionTypeDataTable;
            // The table writes straight into the field through the out argument, so a successful
            // call replaces the empty default dictionary.
            if (!actionSkillDataTable.TryGetActionTypeDataDict(_actionType, out _skillTypeDataDict))
                return false;

            return true;
        }

        /// <summary>
        /// Wraps TryGetSkillTypeData for callers that only need null checks. A missing key and a
        /// failed conversion both come back as null.
        /// </summary>
        public T GetSkillTypeData<T>(string key) where T : class
        {
            T result;
            if (!TryGetSkillTypeData(key, out result))
                return null;

            return result;
        }

        /// <summary>
        /// Looks the key up in the dictionary set by TryPrepare. The raw object found there is
        /// converted into T.
        /// </summary>
        public bool TryGetSkillTypeData<T>(string key, out T outVal) where T : class
        {
            object skillTypeData;
            if(!_skillTypeDataDict.TryGetValue(key, out skillTypeData))
            {
                outVal = null;
                return false;
            }

            // The raw entry is unmarshalled again on every call and nothing is cached. Repeated
            // reads of the same key each run the mapper.
            var behaviourParam = ObjectMapperHelper.Unmarshall<T>(skillTypeData);
            if (behaviourParam == null)
            {
                outVal = null;
                return false;
            }

            outVal = behaviourParam;
            return true;
        }

        public string ActionSkillID { get { return _actionSkillID; } }
        public ActionSkillType ActionType { get { return _actionType; } }
        public ElementalType ElementalType { get { return _elementalType; } }
        public List<string> WeaponEffectIDs { get { return _weaponEffectIDs; } }
        public List<string> ProjectileIDs { get { return _projectileIDs; } }
        public string HitEffectID { get { return _hitEffectID; } }
        /// <summary>
        /// Exposes the mapped "sp_delta" value. It stays 0 when the data omits it.
        /// </summary>
        public int SkillPointDelta { get { return _spDelta; } }
        public int CastingRange { get { return _castingRange; } }
        public string IconFileName { get { return _iconFileName; } }
        public string SkillStartingEffectID { get { return _skillStartingEffectID; } }
    }
}
