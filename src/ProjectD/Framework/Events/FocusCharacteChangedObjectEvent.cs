/*
 * Carries the object ID of the newly focused character as an object event; the ID is fixed at
 * construction.
 */
namespace Telreto.ProjectD.Framework.Events
{
    public class FocusCharacteChangedObjectEvent : ObjectEvent
    {
        public FocusCharacteChangedObjectEvent(string focusCharObjID)
        {
            FocusCharObjID = focusCharObjID;
        }

        public string FocusCharObjID { get; private set; }
    }
}
