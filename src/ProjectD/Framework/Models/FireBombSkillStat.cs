/*
 * Holds the mapped values for the fire-bomb's burning area, both passed to _MakeAOE when the bomb
 * lands.
 */
using Telreto.ObjectMapper;

namespace Telreto.ProjectD.Framework.Models
{
    [Mappable]
    public class FireBombSkillStat
    {
        [MappingField("aoe_affect_value", MappingFieldOption.Required)]
        public float AoeAffectValue;
        [MappingField("aoe_duration", MappingFieldOption.Required)]
        public float AOEDuration = 4.0f;
    }
}
