/*
 * Maps each content type to the level at which it unlocks, read from "embargo_table". Entries that
 * omit "unlock_lv" keep the default of 1.
 */
using System.Collections.Generic;
using Telreto.ObjectMapper;
using Telreto.ProjectD.Content.Types;

namespace Telreto.ProjectD.Framework.Tables
{
    [Mappable]
    public class EmbargoData
    {
        [MappingField("unlock_lv", MappingFieldOption.Optional)]
        public int UnlockLv = 1;
    }

    [Mappable]
    public class EmbargoTable : BaseTable
    {
        [MappingField("embargo_table", MappingFieldOption.Required)]
        private Dictionary<ContentsType, EmbargoData> _embargoDataDict;

        public EmbargoTable()
        {
            _embargoDataDict = new Dictionary<ContentsType, EmbargoData>();
        }

        /// <summary>
        /// Returns the entry's UnlockLv, or a level of 0 with false when the content type has no
        /// entry. This lets callers tell a missing entry apart from one that unlocks at level 1.
        /// </summary>
        public bool TryGetContentsUnlockLevel(ContentsType contentsType, out int level)
        {
            EmbargoData outData = null;
            if (_embargoDataDict.TryGetValue(contentsType, out outData))
            {
                level = outData.UnlockLv;
                return true;
            }
            else
            {
                level = 0;
                return false;
            }
        }
    }
}
