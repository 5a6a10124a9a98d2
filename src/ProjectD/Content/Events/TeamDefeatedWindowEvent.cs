/*
 * Same TeamModel payload as TeamDefeatedObjectEvent, but derived from WindowEvent rather than
 * ObjectEvent.
 */
using Telreto.ProjectD.Framework;
using Telreto.ProjectD.Framework.Models;

namespace Telreto.ProjectD.Content.Events
{
    public class TeamDefeatedWindowEvent : WindowEvent
    {
        public TeamDefeatedWindowEvent(TeamModel teamModel)
        {
            TeamModel = teamModel;
        }

        public TeamModel TeamModel
        {
            get;
            private set;
        }
    }
}
