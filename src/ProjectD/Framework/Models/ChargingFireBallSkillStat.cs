/*
 * Stat holder for a charging fire ball skill, filled by the object mapper with required damage and
 * damage scale plus an optional area size.
 */
using UnityEngine;
using System;
using Telreto.ObjectMapper;
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Framework.Interfaces;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Framework.Views;

namespace Telreto.ProjectD.Framework.Models
{
    [Mappable()]
    public class ChargingFireBallSkillStat
    {
        /// <summary>
        /// Has no initializer, so it stays 0 when the optional key is not mapped.
        /// </summary>
        [MappingField("area_size", MappingFieldOption.Optional)]
        public Int32 AreaSize;

        [MappingField("skill_damage", MappingFieldOption.Required)]
        public Single SkillDamage;

        [MappingField("damage_scale", MappingFieldOption.Required)]
        public Single DamageScale;
    }
}
