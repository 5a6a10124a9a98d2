/*
 * Carries a character's model for a first-targeting notice; it is set once in the constructor.
 */
namespace Telreto.ProjectD.Framework.Events
{
    using Telreto.ProjectD.Framework.Models;

    public class FirstTargetingObjectEvent : ObjectEvent
    {
        public FirstTargetingObjectEvent(CharacterModel charModel)
        {
            CharacterModel = charModel;
        }

        public CharacterModel CharacterModel { get; private set; }
    }
}
