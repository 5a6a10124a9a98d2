/*
 * Requests an effect, by ID, at a world position, with a direction and an optional looping
 * duration. The two constructors without a direction use Vector3.right. Only the float constructor
 * sets LoopingDurationModify, so a zero LoopingDuration with the flag off means no override.
 */
namespace Telreto.ProjectD.Framework.Events
{
    using Telreto.ProjectD.Framework.Models;
    using UnityEngine;

    public class CreateEffectObjectEvent : ObjectEvent
    {
        public CreateEffectObjectEvent(string effectID, Vector3 position)
        {
            EffectID = effectID;
            Position = position;
            Direction = Vector3.right;
        }

        public CreateEffectObjectEvent(string effectID, Vector3 position, Vector3 direction)
        {
            EffectID = effectID;
            Position = position;
            Direction = direction;
        }

        /// <summary>
        /// A looping duration cannot be combined with a custom direction here; this constructor
        /// always uses Vector3.right.
        /// </summary>
        public CreateEffectObjectEvent(string effectID, Vector3 position, float loopingDuration)
        {
            EffectID = effectID;
            Position = position;
            Direction = Vector3.right;
            LoopingDurationModify = true;
            LoopingDuration = loopingDuration;
        }

        public string EffectID { get; private set; }
        public Vector3 Position { get; private set; }
        public Vector3 Direction { get; private set; }
        public float LoopingDuration { get; private set; }
        public bool LoopingDurationModify { get; private set; }
    }
}
