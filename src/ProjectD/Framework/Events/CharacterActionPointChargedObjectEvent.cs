/*
 * Carries the object ID of a character whose action point was charged; the ID is fixed at
 * construction.
 */
namespace Telreto.ProjectD.Framework.Events
{
    public class CharacterActionPointChargedObjectEvent : ObjectEvent
    {
        public CharacterActionPointChargedObjectEvent(string objID)
        {
            ChargedCharObjID = objID;
        }

        public string ChargedCharObjID { get; private set; }
    }
}
