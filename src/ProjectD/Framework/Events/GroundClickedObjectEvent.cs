/*
 * Reports a ground click at a world position together with an object ID and a skill ID. All three
 * are stored as given, with no check that the IDs are set.
 */
namespace Telreto.ProjectD.Framework.Events
{
    using UnityEngine;

    public class GroundClickedObjectEvent : ObjectEvent
    {
        public GroundClickedObjectEvent(Vector3 groundPos, string objectID, string skillID)
        {
            GroundPosition = groundPos;
            ObjectID = objectID;
            SkillID = skillID;
        }

        public Vector3 GroundPosition { get; private set; }
        public string ObjectID { get; private set; }
        public string SkillID { get; private set; }
    }
}
