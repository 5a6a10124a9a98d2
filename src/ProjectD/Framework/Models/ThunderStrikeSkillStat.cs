/*
 * Holds the mapped stat values for a skill: whether it can be cancelled, a stun duration, and an
 * optional condition with its ID, duration and affect value.
 */
using UnityEngine;

using Telreto.ObjectMapper;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Tables;
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Framework.Views;


//벼락 스킬 스탯
namespace Telreto.ProjectD.Framework.Models
{
	[Mappable]
	public class ThunderStrikeSkillStat
	{

        /// <summary>
        /// Only this field is required. The others fall back to zero, or to an empty condition ID,
        /// when the mapped data leaves them out.
        /// </summary>
        [MappingField("is_skill_cancelable", MappingFieldOption.Required)]
        public bool IsSkillCancelable;

        [MappingField("stun_duration", MappingFieldOption.Optional)]
        public float StunDuration;

        [MappingField("condition_duration", MappingFieldOption.Optional)]
        public float ConditionDuration;

        [MappingField("condition_affect_value", MappingFieldOption.Optional)]
        public float ConditionAffectValue;

        // 적용할 효과가 무엇인지. Condition
        [MappingField("condition_id", MappingFieldOption.Optional)]
        public string ConditionID = string.Empty;
    }
}
