/*
 * Gives managers a cached transform and ties event subscription to the enable cycle. Subclasses
 * override the two event hooks, which run on every OnEnable before the base call and on every
 * OnDisable after it.
 */
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Pools;
using UnityEngine;

namespace Telreto.ProjectD.Framework.Managers
{
    public class BaseManager : BaseBehaviour
    {
        public Transform CachedTransform
        {
            get;
            private set;
        }

        public override void Awake()
        {
            base.Awake();

            _CacheComponents();
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
        }

        public override void OnEnable()
        {
            _RegisterEvents();

            base.OnEnable();
        }

        public override void OnDisable()
        {
            base.OnDisable();

            _UnregisterEvents();
        }

        /// <summary>
        /// Runs from Awake, so CachedTransform stays null until Awake has run; overrides should
        /// call this base method to keep it set.
        /// </summary>
        protected virtual void _CacheComponents()
        {
            CachedTransform = transform;
        }

        protected virtual void _RegisterEvents()
        {
        }

        protected virtual void _UnregisterEvents()
        {
        }
    }
}
