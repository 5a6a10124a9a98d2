/*
 * Names, by object ID, the actor whose highlight is to be cleared.
 */
namespace Telreto.ProjectD.Framework.Events
{
    public class ActorUnhighlightEvent : ObjectEvent
    {
        public ActorUnhighlightEvent(string objectId)
        {
            ObjectID = objectId;
        }

        public string ObjectID { get; private set; }
    }
}
