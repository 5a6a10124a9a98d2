/*
 * Shows a dropped item as a clone of a prefab. BindDropProto supplies the prefab path and must be
 * called before AsyncLoad. AsyncLoad clones the prefab under this object and hides it, and Sync
 * then shows it and replays its effects. BindDropModel stores the model and also passes it to the
 * base actor view.
 */
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Protos;
using System.Collections;
using UnityEngine;

namespace Telreto.ProjectD.Framework.Views
{
    public class DropView : ActorView
    {
        #region Inspector Fields

        [HideInInspector]
        [SerializeField]
        GameObject _dropObject;

        [HideInInspector]
        [SerializeField]
        Transform _dropTransform;

        #endregion

        #region Bind

        public void BindDropProto(DropProto dropProto)
        {
            DropProto = dropProto;
        }

        public DropProto DropProto
        {
            get;
            private set;
        }

        public void BindDropModel(DropModel dropModel)
        {
            DropModel = dropModel;

            // 부모 클래스로 Actor Model 을 바인딩
            BindActorModel(dropModel);
        }

        public DropModel DropModel
        {
            get;
            private set;
        }

        #endregion


        #region Virtual Methods

        public override IEnumerator AsyncLoad()
        {
            GameObject dropPrefab = null;
            // If the load fails, the coroutine ends and no clone is made.
            if (!BehaviourSingleton<ResourceManager>.Instance.TryLoadPrefab(DropProto.PrefabPath, out dropPrefab))
                yield break;

            // The clone starts inactive and is shown only by Sync.
            _dropTransform = CloningHelper.Clone(transform, dropPrefab.transform);
            _dropObject = _dropTransform.gameObject;
            _dropObject.SetActive(false);

            // Replay setup and preloading run only when IsSafe returns true.
            if (NcEffectBehaviour.IsSafe())
            {
                NsEffectManager.SetReplayEffect(_dropObject);
                NsEffectManager.PreloadResource(_dropObject);
            }
        }

        public override void Sync()
        {
            _dropObject.SetActive(true);
            NsEffectManager.RunReplayEffect(_dropObject, false);
        }

        #endregion
    }
}
