/*
 * Window event that tells listeners which character object ID it concerns; the ID is set at
 * construction and read-only afterward.
 */
using Telreto.ProjectD.Framework;

namespace Telreto.ProjectD.Content.Events
{
    public class CharActionSkillEnableChangedWindowEvent : WindowEvent
    {
        public CharActionSkillEnableChangedWindowEvent(string charObjID)
        {
            CharObjID = charObjID;
        }

        public string CharObjID
        {
            get;
            private set;
        }
    }
}
