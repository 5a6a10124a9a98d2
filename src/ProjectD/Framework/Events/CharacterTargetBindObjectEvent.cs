/*
 * Carries a change of target for the object with the given ID, holding both the previous and the
 * new target object IDs. No check is made that the two IDs differ.
 */
namespace Telreto.ProjectD.Framework.Events
{
    public class CharacterTargetBindObjectEvent : ObjectEvent
    {
        public CharacterTargetBindObjectEvent(string objectID, string prevTargetObjectID, string newTargetObjectID)
        {
            ObjectID = objectID;
            PrevTargetObjectID = prevTargetObjectID;
            NewTargetObjectID = newTargetObjectID;
        }

        public string ObjectID { get; private set; }
        public string PrevTargetObjectID { get; private set; }
        public string NewTargetObjectID { get; private set; }
    }
}
