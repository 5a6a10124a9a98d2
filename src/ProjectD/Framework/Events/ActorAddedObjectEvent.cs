/*
 * Carries a newly added actor's model, three of its scene transforms and a flag for whether a
 * border is needed. The constructor sets every value once, and the private setters keep them
 * unchanged afterwards.
 */
namespace Telreto.ProjectD.Framework.Events
{
    using UnityEngine;

    using Models;

    public class ActorAddedObjectEvent : ObjectEvent
    {
        public ActorAddedObjectEvent(ActorModel actorModel, Transform actorTransform, Transform actorTopTransform, Transform actorBodyTransform, bool isNeedBorder)
        {
            ActorModel = actorModel;
            ActorTransform = actorTransform;
            ActorTopTransform = actorTopTransform;
            ActorBodyTransform = actorBodyTransform;
            IsNeedBorder = isNeedBorder;
        }

        public ActorModel ActorModel { get; private set; }
        public Transform ActorTransform { get; private set; }
        public Transform ActorTopTransform { get; private set; }
        public Transform ActorBodyTransform { get; private set; }
        public bool IsNeedBorder { get; private set; }
    }
}
