/*
 * Mapped, read-only description of a triggered action skill: its skill ID, action type, trigger
 * type and element, each exposed through a getter.
 */
using UnityEngine;
using Telreto.ObjectMapper;
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Types;

namespace Telreto.ProjectD.Framework.Protos
{
    [Mappable]
    public class TriggerActionSkillProto
    {
        [MappingField("action_skill_id", MappingFieldOption.Required)]
        private string _triggerSkillID = string.Empty;
        public string TriggerActionSkillID { get { return _triggerSkillID; } }

        [MappingField("action_type_id", MappingFieldOption.Required)]
        private TriggerActionSkillType _triggerActionSkillType;
        public TriggerActionSkillType TriggerActionSkillType { get { return _triggerActionSkillType; } }

        /// <summary>
        /// Like the other three fields, these are marked Required and have only getters, so their
        /// values come solely from mapping.
        /// </summary>
        [MappingField("trigger_type", MappingFieldOption.Required)]
        private ActionSkillTriggerType _triggerType;
        public ActionSkillTriggerType TriggerType { get { return _triggerType; } }

        [MappingField("element_type", MappingFieldOption.Required)]
        private ElementalType _elementalType;
        public ElementalType ElementalType { get { return _elementalType; } }
    }
}
