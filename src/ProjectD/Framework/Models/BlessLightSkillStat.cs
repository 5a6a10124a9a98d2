/*
 * Mapped stat block for a heal that also applies a condition over an area. Heal point, heal scale,
 * area size, duration and condition ID are required. The two affect values are optional and stay 0
 * when absent.
 */
using Telreto.ObjectMapper;

namespace Telreto.ProjectD.Framework.Models
{
    [Mappable]
    public class BlessLightSkillStat
    {
        [MappingField("heal_point", MappingFieldOption.Required)]
        public float HealPoint;
        [MappingField("heal_scale", MappingFieldOption.Required)]
        public float HealScale;

        [MappingField("condition_area_size", MappingFieldOption.Required)]
        public int ConditionAreaSize;
        [MappingField("condition_duration", MappingFieldOption.Required)]
        public float ConditionDuration;

        [MappingField("condition_id", MappingFieldOption.Required)]
        public string ConditionID = string.Empty;
        [MappingField("condition_affect_value", MappingFieldOption.Optional)]
        public float ConditionAffectValue;

        [MappingField("condition_affect_value_scale", MappingFieldOption.Optional)]
        public float ConditionAffectValueScale;
    }
}
