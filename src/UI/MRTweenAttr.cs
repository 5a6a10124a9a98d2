using UnityEngine;

namespace Telreto.UI
{
    /// <summary>
    /// One animated attribute of an MRTweener: it binds to the tweener's object and shows the
    /// tween at a factor from 0 (start) to 1 (end).
    /// </summary>
    [System.Serializable]
    public abstract class MRTweenAttr
    {
        public abstract MRTweenType type { get; }

        public abstract void BindGameObject(GameObject go);

        public abstract void ApplyFactor(float factor, bool isFinished);
    }
}
