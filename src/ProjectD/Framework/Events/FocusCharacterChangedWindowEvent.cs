/*
 * Carries the object ID of the newly focused character as a window event; the ID is fixed at
 * construction.
 */
namespace Telreto.ProjectD.Framework.Events
{
    public class FocusCharacterChangedWindowEvent : WindowEvent
    {
        public FocusCharacterChangedWindowEvent(string focusCharObjID)
        {
            FocusCharObjID = focusCharObjID;
        }

        public string FocusCharObjID { get; private set; }
    }
}
