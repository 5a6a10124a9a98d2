/*
 * Wraps an added actor's model in a window event; the model is set once and read-only afterwards.
 */
namespace Telreto.ProjectD.Framework.Events
{
    using Models;

    public class ActorAddedWindowEvent : WindowEvent
    {
        public ActorAddedWindowEvent(ActorModel actorModel)
        {
            ActorModel = actorModel;
        }

        public ActorModel ActorModel { get; private set; }
    }
}
