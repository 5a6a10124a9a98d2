/*
 * Shows a projectile as a clone of a prefab named by the bound proto's ProjectileID. AsyncLoad
 * clones it under this object and hides it. Each Sync then turns it to the model's direction,
 * places it at the model's offset, shows it and replays its effects.
 */
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Protos;
using Telreto.Util;
using System.Collections;
using UnityEngine;

namespace Telreto.ProjectD.Framework.Views
{
    public class ProjectileView : ActorView
    {
        #region Inspector Fields

        [HideInInspector]
        [SerializeField]
        GameObject _projectileObject;

        [HideInInspector]
        [SerializeField]
        Transform _projectileTransform;

        #endregion

        #region Bind

        public void BindProjectileProto(ProjectileProto projectileProto)
        {
            ProjectileProto = projectileProto;
        }

        public ProjectileProto ProjectileProto
        {
            get;
            private set;
        }

        public void BindProjectileModel(ProjectileModel projectileModel)
        {
            ProjectileModel = projectileModel;

            // 부모 클래스로 Actor Model 을 바인딩
            BindActorModel(projectileModel);
        }

        public ProjectileModel ProjectileModel
        {
            get;
            private set;
        }

        #endregion


        #region Virtual Methods

        public override IEnumerator AsyncLoad()
        {
            GameObject projectilePrefab = null;
            // If the load fails, the coroutine ends, and Sync later returns early because no clone
            // exists.
            if (!BehaviourSingleton<ResourceManager>.Instance.TryLoadPrefab(ProjectileProto.ProjectileID, out projectilePrefab))
                yield break;

            _projectileTransform = CloningHelper.Clone(transform, projectilePrefab.transform);
            _projectileObject = _projectileTransform.gameObject;
            _projectileObject.SetActive(false);

            if (NcEffectBehaviour.IsSafe())
            {
                NsEffectManager.SetReplayEffect(_projectileObject);
                NsEffectManager.PreloadResource(_projectileObject);
            }
        }

        public override void Sync()
        {
            if (_projectileTransform == null)
                return;

            float repairRotation = 0;
            // The z rotation comes from the model, with a repair rotation of 0.
            float zRotation = ProjectileModel.GetDirectionDegree(repairRotation, 32);
            _projectileTransform.localEulerAngles = new Vector3(0, 0, zRotation);

            // The model's y and z are swapped, so DeltaPosition (2, 0, 1) gives a local position
            // of (2, 1, 0).
            _projectileTransform.localPosition = new Vector3(ProjectileModel.DeltaPosition.x, ProjectileModel.DeltaPosition.z, ProjectileModel.DeltaPosition.y);

            _projectileObject.SetActive(true);
            // The replay runs on every Sync, not only the first.
            NsEffectManager.RunReplayEffect(_projectileObject, false);
        }
        #endregion
    }
}
