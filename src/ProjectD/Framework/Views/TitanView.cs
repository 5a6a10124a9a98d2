/*
 * Shows a titan through a Spine skeleton on the child named BodySpine. AsyncLoad loads the
 * skeleton asset named by the bound TitanProto, assigns it with a scaled size and the configured
 * time scale, and hides the child. Sync activates the child while its state is still null, and
 * SetSkelAni sets the animation on track 0.
 */
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Protos;
using Telreto.Util;
using System.Collections;
using UnityEngine;

namespace Telreto.ProjectD.Framework.Views
{
    public class TitanView : ActorView
    {
        #region Fields
        Transform _cachedTransform;

        [HideInInspector]
        [SerializeField]
        private SkeletonAnimation _skelAni;
        #endregion
        #region Bind

        public void BindTitanProto(TitanProto titanProto)
        {
            TitanProto = titanProto;
        }

        public TitanProto TitanProto
        {
            get;
            private set;
        }

        /// <summary>
        /// Stores the model only; it is not passed to BindActorModel.
        /// </summary>
        public void BindTitanModel(TitanModel titanModel)
        {
            TitanModel = titanModel;
        }

        public TitanModel TitanModel
        {
            get;
            private set;
        }
        #endregion

        #region
        protected override void _OnAwake()
        {
            _cachedTransform = transform;
        }

        #endregion

        #region Virtual Methods

        public override IEnumerator AsyncLoad()
        {
            // The load result is ignored, and the coroutine ends one frame later.
            _TryLoadBodySpine();
            yield return null;
        }

        bool _TryLoadBodySpine()
        {
            string skelPath = TitanProto.SpineFilePath;

            SkeletonDataAsset skelDataAsset;
            BehaviourSingleton<ResourceManager>.Instance.TryLoadSpineAsset(skelPath, out skelDataAsset);

            // 일단 여기서 로드해준다.
            Transform spineTransform = _cachedTransform.FindChild("BodySpine");

            // Without the BodySpine child or its SkeletonAnimation, the load stops, and Sync will
            // then do nothing.
            if (spineTransform == null)
                return false;

            // Example: BodyScale (1, 1, 1) gives a local scale of (0.6, 0.6, 0.6).
            spineTransform.localScale = TitanProto.BodyScale*0.6f;

            SkeletonAnimation skelAni = spineTransform.gameObject.GetComponent<SkeletonAnimation>();
            if ( skelAni == null)
                return false;

            skelAni.skeletonDataAsset = skelDataAsset;
            skelAni.timeScale = StaticSingleton<AppConfig>.Instance.DefaultSpineTimeScale;
            _skelAni = skelAni;
            _skelAni.gameObject.SetActive(false);
            
            return true;
        }
        public override void Sync()
        {
            _TrySyncBodySpine();
        }

        bool _TrySyncBodySpine()
        {
            if (_skelAni == null)
                return false;

            // Activation happens only while the state is null. Later Syncs leave the object as it
            // is and return true whenever a skeleton was loaded.
            if(_skelAni.state == null)
                _skelAni.gameObject.SetActive(true);

            return true;
        }

       
        /// <summary>
        /// Replaces whatever plays on track 0. It dereferences the state, so it needs a loaded
        /// skeleton whose state exists.
        /// </summary>
        public void SetSkelAni(string aniName, bool isLoop)
        {
            _skelAni.state.SetAnimation(0, aniName, isLoop);          
        }
        #endregion
    }
}
