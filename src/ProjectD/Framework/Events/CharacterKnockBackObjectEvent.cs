/*
 * Requests a knock-back on the object with the given ID, from the given point and over the given
 * range. The range is stored as given, with no sign or zero check.
 */
namespace Telreto.ProjectD.Framework.Events
{
    using UnityEngine;

    public class CharacterKnockBackObjectEvent : ObjectEvent
    {
        public CharacterKnockBackObjectEvent(string objectID, Vector3 knockbackFrom, float knockbackRange)
        {
            ObjectID = objectID;
            KnockbackFrom = knockbackFrom;
            KnockbackRange = knockbackRange;
        }

        public string ObjectID { get; private set; }
        public Vector3 KnockbackFrom { get; private set; }
        public float KnockbackRange { get; private set; }
    }
}
