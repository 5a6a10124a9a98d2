/*
 * Object event holding a highlight on/off flag, a tag, an object ID and the action-skill target
 * search info, all set in the constructor; the private setters keep them fixed for every listener
 * that receives the event.
 */
using Telreto.ProjectD.Framework;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Types;

namespace Telreto.ProjectD.Content.Events
{
    public class CharHighLightObjectEvent : ObjectEvent
    {
        public CharHighLightObjectEvent(bool isActive, string tag, string objectID, 
            ActionSkillModel.ActionSkillTargetSearchInfo searchInfo)
        {
            IsActive = isActive;
            Tag = tag;
            ObjectID = objectID;
            SearchInfo = searchInfo;
        }
        
        public bool IsActive { get; private set; }
        public string Tag { get; private set; }
        public string ObjectID { get; private set; }
        public ActionSkillModel.ActionSkillTargetSearchInfo SearchInfo { get; private set; }
    }
}
