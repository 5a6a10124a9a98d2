/*
 * Carries the attacking actor's model and, optionally, the wounded actor's model; WoundedModel
 * stays null when the caller omits it.
 */
namespace Telreto.ProjectD.Framework.Events
{
    using Models;

    public class ActorAttackObjectEvent : ObjectEvent
    {
        public ActorAttackObjectEvent(ActorModel actorModel, ActorModel woundedModel = null)
        {
            ActorModel = actorModel;
            WoundedModel = woundedModel;
        }

        public ActorModel ActorModel { get; private set; }
        public ActorModel WoundedModel { get; private set; }
    }
}
