/*
 * Mapped table of data for each action skill type, each entry a loose dictionary of named values,
 * looked up by type through TryGetActionTypeDataDict.
 */
using UnityEngine;
using System.Collections.Generic;
using Telreto.ObjectMapper;
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Types;

namespace Telreto.ProjectD.Framework.Tables
{
    [Mappable]
    public class ActionTypeDataTable : BaseTable
    {
        [MappingField("action_type_datas", MappingFieldOption.Optional)]
        private Dictionary<ActionSkillType, Dictionary<string, object>> _actionTypeDataDict = new Dictionary<ActionSkillType, Dictionary<string, object>>();

        public bool TryGetActionTypeDataDict(ActionSkillType actionType, out Dictionary<string, object> dataDict)
        {
            if (!_actionTypeDataDict.TryGetValue(actionType, out dataDict))
            {
                // On a miss the out value is a fresh empty dictionary rather than null, so callers
                // can read it without a null check, and it is not stored in the table.
                dataDict = new Dictionary<string, object>();
                return false;
            }

            return true;
        }
    }
}
