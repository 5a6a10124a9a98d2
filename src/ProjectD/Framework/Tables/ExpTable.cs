/*
 * Holds the experience needed to leave each level, as a list read from "exp" where index currentLv
 * holds the amount for that level. MaxLevel is the length of the list.
 */
using System.Collections.Generic;

using Telreto.ObjectMapper;

namespace Telreto.ProjectD.Framework.Tables
{
    [Mappable]
    public class ExpTable : BaseTable
    {
        [MappingField("exp", MappingFieldOption.Required)]
        private List<float> _requireExps;

        public ExpTable()
        {

        }

        /// <summary>
        /// Returns true only for a positive requirement. At or beyond MaxLevel the -1 from
        /// GetExpForNextLevel gives false, and a stored 0 gives false too.
        /// </summary>
        public bool TryGetExpForNextLevel(int currentLv, out float requireExp)
        {
            requireExp = GetExpForNextLevel(currentLv);
            return requireExp > 0;
        }

        /// <summary>
        /// Indexes the list directly by level. Example: with 50 entries, level 10 reads index 10
        /// and level 50 returns -1.
        /// </summary>
        public float GetExpForNextLevel(int currentLv)
        {
            if (currentLv < MaxLevel)
            {
                return _requireExps[currentLv];
            }
            return -1;
        }

        /// <summary>
        /// Checks against the caller's maxLevel instead of the list length, and returns -1 above
        /// it.
        /// </summary>
        public float GetExpForNextLevel(int currentLv, int maxLevel)
        {
            if (currentLv <= maxLevel)
            {
                return _requireExps[currentLv];
            }
            return -1;
        }

        public int MaxLevel
        {
            get { return _requireExps.Count; }
        }
    }
}
