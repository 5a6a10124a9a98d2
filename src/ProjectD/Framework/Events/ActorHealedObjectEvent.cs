/*
 * Reports a heal on an actor: the actor's model, the recovered amount and the kind of recovery.
 * The amount is stored unchanged, with no clamping or sign check.
 */
namespace Telreto.ProjectD.Framework.Events
{
    using Models;
    using Types;

    public class ActorHealedObjectEvent : ObjectEvent
    {
        public ActorHealedObjectEvent(ActorModel actorModel, float recovery, RecoveryType recoveryType)
        {
            ActorModel = actorModel;
            Recovery = recovery;
            RecoveryType = recoveryType;
        }

        public ActorModel ActorModel { get; private set; }
        public float Recovery { get; private set; }
        public RecoveryType RecoveryType { get; private set; }
    }
}
