/*
 * Holds the mapped fire-shower stats. AreaSize sizes each landing's ellipse, ProjectileAmount sets
 * how many fireballs spawn and how long the skill waits, and damage and scale apply per target.
 */
using Telreto.ObjectMapper;

namespace Telreto.ProjectD.Framework.Models
{
    [Mappable]
    public class FireShowerSkillStat
    {
        [MappingField("area_size", MappingFieldOption.Required)]
        public int AreaSize;
        [MappingField("projectile_amount", MappingFieldOption.Required)]
        public int ProjectileAmount;
        [MappingField("skill_damage", MappingFieldOption.Required)]
        public float SkillDamage;
        [MappingField("damage_scale", MappingFieldOption.Required)]
        public float DamageScale;
    }
}
