/*
 * Window event that hands listeners the CharacterModel given to its constructor, exposed through a
 * getter with a private setter.
 */
using Telreto.ProjectD.Framework;
using Telreto.ProjectD.Framework.Models;

namespace Telreto.ProjectD.Content.Events
{
    public class CharacterActionPointChargedWindowEvent : WindowEvent
    {
        public CharacterActionPointChargedWindowEvent(CharacterModel charModel)
        {
            CharacterModel = charModel;
        }

        public CharacterModel CharacterModel
        {
            get;
            private set;
        }
    }
}
