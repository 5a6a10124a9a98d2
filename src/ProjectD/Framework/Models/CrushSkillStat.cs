/*
 * Holds the base damage and damage scale for a crush skill, filled by the object mapper from the
 * required skill_damage and damage_scale keys; no skill behaviour is defined here.
 */
namespace Telreto.ProjectD.Framework.Models
{
    using Telreto.ProjectD.Framework.Controllers;
    using Telreto.ProjectD.Framework.Events;
    using Telreto.ProjectD.Framework.Managers;
    using Telreto.ProjectD.Framework.Types;
    using Telreto.ProjectD.Framework.Views;
    using UnityEngine;

    using Telreto.ObjectMapper;

    [Mappable]
    public class CrushSkillStat
    {
        [MappingField("skill_damage", MappingFieldOption.Required)]
        public float SkillDamage;

        [MappingField("damage_scale", MappingFieldOption.Required)]
        public float DamageScale;
    }
}
