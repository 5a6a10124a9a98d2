/*
 * Holds the mapped numbers for the final-blow skill. Damage and scale feed the shared damage
 * model, the condition duration goes to each struck target, and the AOE values go to the area
 * created after the hit.
 */
using Telreto.ObjectMapper;

namespace Telreto.ProjectD.Framework.Models
{
    [Mappable]
    public class FinalBlowSkillStat
    {
        [MappingField("skill_damage", MappingFieldOption.Required)]
        public float SkillDamage;
        [MappingField("damage_scale", MappingFieldOption.Required)]
        public float DamageScale;
        [MappingField("condition_duration", MappingFieldOption.Required)]
        public float ConditionDuration;
        /// <summary>
        /// Optional; when mapping does not set them, the fields keep the float default of 0.
        /// </summary>
        [MappingField("aoe_duration", MappingFieldOption.Optional)]
        public float AoeDuration;
        [MappingField("aoe_affect_value", MappingFieldOption.Optional)]
        public float AoeAffectValue;
    }
}
