/*
 * Carries a character's model with a balloon model as a window event; both are stored as given.
 */
namespace Telreto.ProjectD.Framework.Events
{
    using Telreto.ProjectD.Framework.Models;

    public class CreateBalloonWindowEvent : WindowEvent
    {
        public CreateBalloonWindowEvent(CharacterModel charModel, BalloonModel balloonModel)
        {
            CharacterModel = charModel;
            BalloonModel = balloonModel;
        }

        public CharacterModel CharacterModel { get; private set; }
        public BalloonModel BalloonModel { get; private set; }
    }
}
