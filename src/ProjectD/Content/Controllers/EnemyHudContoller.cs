/*
 * Places an enemy HUD window on a target transform and binds the given EnemyModel to it. Prepare
 * unbinds the previous model first, so the same HUD can be prepared again for another enemy.
 */
using Telreto.ProjectD.Framework.Controllers;
using UnityEngine;
using Telreto.Tools;
using Telreto.ProjectD.Content.Models;

namespace Telreto.ProjectD.Content.Controllers
{
    [RequireComponent(typeof (HUDBinder))]
    public class EnemyHudContoller : WindowController
    {
        private HUDBinder _hudBinder;

        public void Prepare(Transform targetTransform, EnemyModel model)
        {
            if(_hudBinder == null)
            {
                _hudBinder = this.gameObject.GetComponent<HUDBinder>();
            }

            _hudBinder.SetSrcTransform(targetTransform);
            _hudBinder.SetTargetTransform(this.transform);

            UnbindDocument("_EnemyModel");
            BindDocument("_EnemyModel", model);
        }
    }
}
