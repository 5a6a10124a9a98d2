/*
 * Maps each action skill slot to the rank that unlocks it, read from "action_skill_unlock_table".
 */
using Telreto.ObjectMapper;
using System.Collections.Generic;
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Framework.Protos;

namespace Telreto.ProjectD.Framework.Tables
{
    [Mappable]
    public class SkillUnlockTable : BaseTable
    {
        [MappingField("action_skill_unlock_table", MappingFieldOption.Required)]
        private Dictionary<int, int> _skillUnlockDict = null;

        public SkillUnlockTable()
        {

        }

        /// <summary>
        /// A null dictionary and a missing slot both give -1 with false. Callers therefore see the
        /// same result whether no data was mapped or the slot is not listed.
        /// </summary>
        public bool TryGetSkillUnlockRank(int slot, out int rank)
        {
            if (_skillUnlockDict == null)
            {
                rank = -1;
                return false;
            }

            if (_skillUnlockDict.TryGetValue(slot, out rank))
            {
                return true;
            }
            else
            {
                rank = -1;
                return false;
            }
        }
    }
}
