/*
 * Reports a finished resurrection with the character's model and three of its scene transforms,
 * all fixed at construction. Unlike CharacterResurrectObjectEvent it carries no recovery scale or
 * position, and the transforms are kept as references to the scene objects.
 */
namespace Telreto.ProjectD.Framework.Events
{
    using UnityEngine;

    using Telreto.ProjectD.Framework.Models;

    public class CharacterResurrectedObjectEvent : ObjectEvent
    {
        public CharacterResurrectedObjectEvent(CharacterModel characterModel, Transform actorTransform, Transform actorTopTransform, Transform actorBodyTransform)
        {
            CharacterModel = characterModel;
            ActorTransform = actorTransform;
            ActorTopTransform = actorTopTransform;
            ActorBodyTransform = actorBodyTransform;
        }

        public CharacterModel CharacterModel { get; private set; }
        public Transform ActorTransform { get; private set; }
        public Transform ActorTopTransform { get; private set; }
        public Transform ActorBodyTransform { get; private set; }
    }
}
