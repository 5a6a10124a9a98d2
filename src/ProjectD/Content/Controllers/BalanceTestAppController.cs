/*
 * An AppController subclass that adds nothing to its base.
 */
using UnityEngine;

using Telreto.ProjectD.Framework.Controllers;

namespace Telreto.ProjectD.Content.Controllers
{
    public class BalanceTestAppController : AppController
    {

    }
}
