/*
 * Carries a character's model and a skill trigger type, both fixed at construction; the trigger
 * type is stored exactly as given.
 */
namespace Telreto.ProjectD.Framework.Events
{
    using Telreto.ProjectD.Framework.Models;
    using Telreto.ProjectD.Framework.Types;


    public class SkillTriggerObjectEvent : ObjectEvent
    {
        public SkillTriggerObjectEvent(CharacterModel charModel, SkillTriggerType triggerType)
        {
            CharModel = charModel;
            TriggerType = triggerType;
        }

        public CharacterModel CharModel { get; private set; }
        public SkillTriggerType TriggerType { get; private set; }
    }
}
