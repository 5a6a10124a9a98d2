/*
 * Carries an object ID and a guide line duration as a window event; both are fixed at
 * construction, and the duration is stored as given.
 */
namespace Telreto.ProjectD.Framework.Events
{
    public class ActorGuideLineWindowEvent : WindowEvent
    {
        public ActorGuideLineWindowEvent(string objectID, float duration)
        {
            ObjectID = objectID;
            GuideLineDuration = duration;
        }

        public string ObjectID { get; private set; }
        public float GuideLineDuration { get; private set; }
    }
}
