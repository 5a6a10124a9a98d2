/*
 * Requests an effect, by ID, on the object with the given ID. The two-argument constructor leaves
 * LoopingDurationModify false and LoopingDuration at zero, and only the three-argument one sets
 * the flag. Readers should check LoopingDurationModify before using the duration.
 */
namespace Telreto.ProjectD.Framework.Events
{
    using Telreto.ProjectD.Framework.Models;
    using UnityEngine;

    public class CreateActorEffectObjectEvent : ObjectEvent
    {
        public CreateActorEffectObjectEvent(string effectID, string objectID)
        {
            EffectID = effectID;
            ObjectID = objectID;
        }

        public CreateActorEffectObjectEvent(string effectID, string objectID, float loopingDuration)
        {
            EffectID = effectID;
            ObjectID = objectID;
            LoopingDurationModify = true;
            LoopingDuration = loopingDuration;
        }

        public string EffectID { get; private set; }
        public string ObjectID { get; private set; }
        public bool LoopingDurationModify { get; private set; }
        public float LoopingDuration { get; private set; }
    }
}
