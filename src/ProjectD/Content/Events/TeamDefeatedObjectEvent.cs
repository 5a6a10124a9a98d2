/*
 * Object event reporting a TeamModel, fixed at construction and exposed read-only.
 */
using Telreto.ProjectD.Framework;
using Telreto.ProjectD.Framework.Models;

namespace Telreto.ProjectD.Content.Events
{
    public class TeamDefeatedObjectEvent : ObjectEvent
    {
        public TeamDefeatedObjectEvent(TeamModel teamModel)
        {
            TeamModel = teamModel;
        }

        public TeamModel TeamModel { get; private set; }
    }
}
