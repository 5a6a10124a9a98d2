/*
 * Attaches a HUD window to a runner: Prepare caches the HUDBinder on first use, makes it track
 * targetTransform through this window's transform, and binds the runner model as the
 * "_RunnerModel" document.
 */
using UnityEngine;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Content.Models;
using Telreto.Tools;

namespace Telreto.ProjectD.Content.Controllers
{
    [RequireComponent (typeof (HUDBinder))]
    public class RunnerHudContoller : WindowController
    {
        private HUDBinder _hudBinder;

        public void Prepare (Transform targetTransform, RunnerModel model)
        {
            if (_hudBinder == null)
            {
                _hudBinder = gameObject.GetComponent<HUDBinder> ();
            }
            _hudBinder.SetSrcTransform (targetTransform);
            _hudBinder.SetTargetTransform (transform);
            BindDocument ("_RunnerModel", model);
        }
    }
}
