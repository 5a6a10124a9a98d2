/*
 * Reports a change in a character's condition as a window event: the character, the condition
 * model and the condition state, all fixed at construction. ActorConditionObjectEvent carries the
 * same three values as an object event.
 */
namespace Telreto.ProjectD.Framework.Events
{
    using Models;
    using Telreto.ProjectD.Content.Models;
    using Types;
    using Telreto.ProjectD.Content.Types;

    public class ActorConditionWindowEvent : WindowEvent
    {
        public ActorConditionWindowEvent(CharacterModel charModel, ConditionModel conditionModel, ConditionStateType conditionState)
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
