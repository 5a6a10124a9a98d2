using System.Collections.Generic;
using UnityEngine;

namespace Telreto.ProjectD.Framework.Pools
{
    /// <summary>
    /// Component that keeps clones of one prefab under its own transform. An allocated clone is
    /// named and activated; a freed one is deactivated and handed out again by a later
    /// allocation, so clones are only made when no freed one is left.
    /// </summary>
    public class ObjectPool : MonoBehaviour
    {
        private GameObject _prefab;
        private List<GameObject> _freeObjects = new List<GameObject>();
        private List<GameObject> _activeObjects = new List<GameObject>();
        private int _madeCount;

        public ObjectPool() : base()
        {
        }

        /// <summary>
        /// The prefab may be inactive; clones are activated when allocated.
        /// </summary>
        public virtual void BindPrefab(GameObject prefab)
        {
            _prefab = prefab;
        }

        /// <summary>
        /// Makes count inactive clones named after the prefab, ready for allocation.
        /// </summary>
        public void PreloadObjects(int count)
        {
            PreloadObjects(_prefab.name, count);
        }

        /// <summary>
        /// Makes count inactive clones named namePrefix followed by a running number, for example
        /// "enemyHud_0", ready for allocation.
        /// </summary>
        public void PreloadObjects(string namePrefix, int count)
        {
            for (int i = 0; i < count; i++)
            {
                GameObject newObject;
                if (!_TryMakeObject(out newObject))
                {
                    return;
                }

                newObject.name = string.Format("{0}{1}", namePrefix, _madeCount - 1);
                newObject.SetActive(false);
                _freeObjects.Add(newObject);
            }
        }

        /// <summary>
        /// Takes the most recently freed clone, or makes a new one when none is free, names it
        /// objectName and activates it. False only when no prefab is bound.
        /// </summary>
        public virtual bool TryAllocObject(string objectName, out GameObject obj)
        {
            if (_freeObjects.Count > 0)
            {
                obj = _freeObjects[_freeObjects.Count - 1];
                _freeObjects.RemoveAt(_freeObjects.Count - 1);
            }
            else if (!_TryMakeObject(out obj))
            {
                return false;
            }

            obj.name = objectName;
            obj.SetActive(true);
            _activeObjects.Add(obj);
            return true;
        }

        /// <summary>
        /// Same as TryFreeObject, for callers that only hand back objects taken from this pool.
        /// </summary>
        public void FreeObject(GameObject obj)
        {
            TryFreeObject(obj);
        }

        /// <summary>
        /// Deactivates an allocated object and keeps it for reuse. False when the object is not
        /// currently allocated from this pool, for example when it was already freed.
        /// </summary>
        public bool TryFreeObject(GameObject obj)
        {
            if (!_activeObjects.Remove(obj))
            {
                return false;
            }

            obj.SetActive(false);
            _freeObjects.Add(obj);
            return true;
        }

        /// <summary>
        /// Number of objects allocated and not yet freed.
        /// </summary>
        public int ActiveCount
        {
            get { return _activeObjects.Count; }
        }

        private bool _TryMakeObject(out GameObject newObject)
        {
            if (_prefab == null)
            {
                newObject = null;
                return false;
            }

            newObject = CloningHelper.Clone(transform, _prefab.transform).gameObject;
            _madeCount++;
            return true;
        }
    }
}
