/*
 * For each action skill slot, lists the highest skill level allowed at each character level, read
 * from "action_skill_levelup_table". Index charLevel-1 holds the cap for that character level. The
 * last entry is the slot's overall maximum, and a forward search finds the character level needed
 * to reach a given skill level. Each lookup returns -1 with false for an unknown slot.
 */
using Telreto.ProjectD.Framework.Protos;
using Telreto.ObjectMapper;
using System.Collections.Generic;

namespace Telreto.ProjectD.Framework.Tables
{
    [Mappable]
    public class SkillLevelUpTable : BaseTable
    {
        [MappingField("action_skill_levelup_table", MappingFieldOption.Required)]
        private Dictionary<int, List<int>> _skillSlotLevelsDict = new Dictionary<int, List<int>>();

        public SkillLevelUpTable()
        {

        }

        /// <summary>
        /// Reads the last entry as the maximum. Example: a list of 1, 2, 2, 3 gives 3.
        /// </summary>
        public bool TryGetMaxSkillSlotLevel(int slot, out int outMaxLv)
        {
            List<int> charLevels = null;

            if (_skillSlotLevelsDict.TryGetValue(slot, out charLevels) == false)
            {
                outMaxLv = -1;
                return false;
            }

            outMaxLv = charLevels[charLevels.Count - 1];
            return true;
        }

        /// <summary>
        /// Character levels are 1-based. Example: with four entries, levels 1 to 4 read indices 0
        /// to 3 and level 5 returns -1 with false.
        /// </summary>
        public bool TryGetLimitSkillSlotLevel(int slot, int charLevel, out int outLimitLv)
        {
            List<int> charLevels = null;

            if (_skillSlotLevelsDict.TryGetValue(slot, out charLevels) == false)
            {
                outLimitLv = -1;
                return false;
            }

            if (charLevels.Count > (charLevel - 1))
            {
                outLimitLv = charLevels[charLevel - 1];
                return true;
            }

            outLimitLv = -1;
            return false;
        }

        /// <summary>
        /// Returns the first character level whose cap reaches skillLevel. Example: with caps 1, 1,
        /// 2, 3, a skill level of 2 stops at index 2 and returns 3. A skill level above every cap
        /// gives -1.
        /// </summary>
        public bool TryGetNextLevelForSkillUp(int slot, int skillLevel, out int outNextCharLv)
        {
            List<int> charLevels = null;

            if (_skillSlotLevelsDict.TryGetValue(slot, out charLevels) == false)
            {
                outNextCharLv = -1;
                return false;
            }

            for (int i = 0; i < charLevels.Count; i++)
            {
                var neededLevel = charLevels[i];
                if (skillLevel <= neededLevel)
                {
                    outNextCharLv = i + 1;
                    return true;
                }
            }

            outNextCharLv = -1;
            return false;
        }
    }
}
