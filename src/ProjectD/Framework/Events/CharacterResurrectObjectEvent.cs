/*
 * Requests a character's resurrection with a recovery scale and a position. The one-argument
 * constructor sets RecoverScale to 1.0 and leaves ResurrectPosition at Vector3's default, the zero
 * vector, so an omitted position reads the same as the origin.
 */
namespace Telreto.ProjectD.Framework.Events
{
    using UnityEngine;

    using Telreto.ProjectD.Framework.Models;

    public class CharacterResurrectObjectEvent : ObjectEvent
    {
        public CharacterResurrectObjectEvent(CharacterModel charModel)
        {
            CharacterModel = charModel;
            RecoverScale = 1.0f;
        }

        public CharacterResurrectObjectEvent(CharacterModel charModel, float recoverScale, Vector3 resurrectPosition)
        {
            CharacterModel = charModel;
            RecoverScale = recoverScale;
            ResurrectPosition = resurrectPosition;
        }

        public CharacterModel CharacterModel { get; private set; }
        public float RecoverScale { get; private set; }
        public Vector3 ResurrectPosition { get; private set; }
    }
}
