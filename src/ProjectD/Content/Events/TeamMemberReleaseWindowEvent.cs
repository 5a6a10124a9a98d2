/*
 * Window event carrying the OutGameCharModel passed in, exposed read-only as ReleaseModel.
 */
using Telreto.ProjectD.Framework;
using Telreto.ProjectD.Framework.Models;

namespace Telreto.ProjectD.Content.Events
{
    public class TeamMemberReleaseWindowEvent : WindowEvent
    {
        public TeamMemberReleaseWindowEvent(OutGameCharModel releaseModel)
        {
            ReleaseModel = releaseModel;
        }

        public OutGameCharModel ReleaseModel { get; private set; }
    }
}
