using Telreto.ObjectMapper;

namespace Telreto.ProjectD.Framework.Models
{
    /// <summary>
    /// Data row for the alpha strike skill: base damage and scale of each of its hits.
    /// </summary>
    [Mappable]
    public class AlphaStrikeSkillStat
    {
        [MappingField("skill_damage", MappingFieldOption.Required)]
        public float SkillDamage;

        [MappingField("damage_scale", MappingFieldOption.Required)]
        public float DamageScale;
    }
}
