/*
 * Looks up a damage multiplier in a nested table that goes from attacking type to defending type.
 * A pair missing at either level gives a neutral ratio of 1.0.
 */
using Telreto.ProjectD.Framework.Types;
using Telreto.ObjectMapper;
using System.Collections.Generic;

namespace Telreto.ProjectD.Framework.Tables
{
    [Mappable]
    public class ElementalTable : BaseTable
    {
        [MappingField("damage_table", MappingFieldOption.Required)]
        private Dictionary<ElementalType, Dictionary<ElementalType, float>> _damageTable = new Dictionary<ElementalType, Dictionary<ElementalType, float>>();

        public ElementalTable()
        {

        }

        /// <summary>
        /// Tries the attacker row first, then the defender entry in that row. Example: an attacker
        /// row holding one defender entry of 1.5 returns 1.5 for that defender and 1.0 for any
        /// other defender.
        /// </summary>
        public float GetDamageRatio(ElementalType attackType, ElementalType defenceType)
        {
            Dictionary<ElementalType, float> attackerDict = null;
            if (_damageTable.TryGetValue(attackType, out attackerDict) == true)
            {
                float ratio = 1.0f;
                if (attackerDict.TryGetValue(defenceType, out ratio) == true)
                {
                    return ratio;
                }
            }
            return 1.0f;
        }
    }
}
