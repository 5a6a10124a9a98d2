/*
 * Holds the required fireball damage values, read from the same "skill_damage" and "damage_scale"
 * keys used by the other skill stats.
 */
using Telreto.ObjectMapper;

namespace Telreto.ProjectD.Framework.Models
{
    [Mappable]
    public class FireballSkillStat
    {
        [MappingField("skill_damage", MappingFieldOption.Required)]
        public float SkillDamage;
        [MappingField("damage_scale", MappingFieldOption.Required)]
        public float DamageScale;
    }
}
