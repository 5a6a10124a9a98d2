/*
 * Caches its own transform in Awake and passes Unity's Awake, OnEnable and OnDisable callbacks on
 * to protected hooks that subclasses override. Position reads and writes go through the cached
 * transform in local space, so they rely on Awake having run first.
 */
using UnityEngine;

using Telreto.MRInspector;


namespace Telreto.ProjectD.Framework
{
    public class HexBehaviour : MRBehaviour
    {
        private Transform _cachedTransform;

        public virtual void Awake()
        {
            // Caching before _OnAwake lets subclass hooks already use CachedTransform.
            _cachedTransform = this.transform;
            _OnAwake();
        }
        protected virtual void _OnAwake()
        {
        }
        public virtual void OnEnable()
        {
            _OnEnable();
        }
        protected virtual void _OnEnable()
        {
        }
        public virtual void OnDisable()
        {
            _OnDisable();
        }
        protected virtual void _OnDisable()
        {
        }
        public virtual void SetCurrentPosition(Vector3 pos)
        {
            // Sets position relative to the parent, not world space; CurrentPosition reads the
            // same local value.
            this.CachedTransform.localPosition = pos;
        }
        public Transform CachedTransform
        {
            get { return _cachedTransform; }
        }
        public Vector3 CurrentPosition
        {
            get { return this.CachedTransform.localPosition; }
        }

    }
}
