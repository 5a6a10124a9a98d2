/*
 * Reports a change in a character's condition as an object event: the character, the condition
 * model and the condition state, all fixed at construction. ActorConditionWindowEvent carries the
 * same three values as a window event.
 */
namespace Telreto.ProjectD.Framework.Events
{
    using Models;
    using Telreto.ProjectD.Content.Models;
    using Telreto.ProjectD.Content.Types;

    public class ActorConditionObjectEvent : ObjectEvent
    {       
        public ActorConditionObjectEvent(CharacterModel charModel, ConditionModel conditionModel, ConditionStateType conditionState)
        {
            CharacterModel = charModel;
            ConditionModel = conditionModel;
            ConditionStateType = conditionState;
        }

        public CharacterModel CharacterModel { get; private set; }
        public ConditionModel ConditionModel { get; private set; }
        public ConditionStateType ConditionStateType { get; private set; }
    }
}
