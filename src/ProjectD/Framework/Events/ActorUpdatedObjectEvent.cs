/*
 * Carries the model of an actor that was updated; it is set once at construction and read-only
 * afterwards.
 */
namespace Telreto.ProjectD.Framework.Events
{
    using Models;

    public class ActorUpdatedObjectEvent : ObjectEvent
    {
        public ActorUpdatedObjectEvent(ActorModel actorModel)
        {
            ActorModel = actorModel;
        }

        public ActorModel ActorModel { get; private set; }
    }
}
