/*
 * Asks for the actor with the given object ID to be highlighted; IsOutLine carries the caller's
 * flag unchanged.
 */
namespace Telreto.ProjectD.Framework.Events
{
    public class ActorHighlightEvent : ObjectEvent
    {
        public ActorHighlightEvent(string objectId, bool isOutLine)
        {
            ObjectID = objectId;
            IsOutLine = isOutLine;
        }

        public string ObjectID { get; private set; }
        public bool IsOutLine { get; private set; }
    }
}
