/*
 * Adds nothing to TeamController; ContentManager registers it as the default and ROBOT team
 * controller.
 */
using Telreto.ProjectD.Framework.Controllers;

namespace Telreto.ProjectD.Content.Controllers
{
    public class RobotTeamController : TeamController
    {
    }
}
