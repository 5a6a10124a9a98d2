/*
 * Carries the model of an actor being removed; it is set once in the constructor and read-only
 * afterwards.
 */
namespace Telreto.ProjectD.Framework.Events
{
    using Models;

    public class ActorRemovedObjectEvent : ObjectEvent
    {
        public ActorRemovedObjectEvent(ActorModel actorModel)
        {
            ActorModel = actorModel;
        }

        public ActorModel ActorModel { get; private set; }
    }
}
