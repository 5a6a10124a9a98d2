/*
 * Carries the object ID and team ID of a character shown for the first time; both are fixed at
 * construction.
 */
namespace Telreto.ProjectD.Framework.Events
{
    public class CharacterFirstBeShownObjectEvent : ObjectEvent
    {
        public CharacterFirstBeShownObjectEvent(string objId, string teamId)
        {
            ObjectID = objId;
            TeamID = teamId;
        }

        public string ObjectID { get; private set; }
        public string TeamID { get; private set; }
    }
}
