/*
 * Carries the model of an actor that dodged; the constructor sets it and it cannot change later.
 */
namespace Telreto.ProjectD.Framework.Events
{
    using Models;

    public class ActorDodgedObjectEvent : ObjectEvent
    {
        public ActorDodgedObjectEvent(ActorModel actorModel)
        {
            ActorModel = actorModel;
        }

        public ActorModel ActorModel { get; private set; }
    }    
}
