/*
 * Tween attribute that drives an MRDoubleProgressBar's ExtensionValue linearly from from to to.
 */
using UnityEngine;

namespace Telreto.UI
{
    [System.Serializable]
    public class MRTweenDoubleProgressBar : MRTweenAttr
    {
        [SerializeField]
        public float from;
        [SerializeField]
        public float to;

        public override MRTweenType type
        {
            get { return MRTweenType.DoubleProgress; }
        }

        private MRDoubleProgressBar mProgressBar = null;

        public MRDoubleProgressBar cachedProgressBar
        {
            get { return mProgressBar; }
        }

        public override void BindGameObject(GameObject go)
        {
            mProgressBar = go.GetComponent<MRDoubleProgressBar>();

            if (mProgressBar == null)
            {
                mProgressBar = go.GetComponentInChildren<MRDoubleProgressBar>();
                // to is overwritten with the bar's current value only when the bar is found on a
                // child. A bar on the object itself keeps the serialized to.
                if (mProgressBar != null)
                    to = mProgressBar.value;
            }
        }

        public float Value
        {
            get
            {
                return mProgressBar.ExtensionValue;
            }
            set
            {
                // Writes are ignored when no bar is bound; the getter needs one.
                if (mProgressBar == null) return;
                mProgressBar.ExtensionValue = value;
            }
        }

        public override void ApplyFactor(float factor, bool isFinished)
        {
            // Unclamped blend. With from 0.2, to 0.8 and factor 0.5 the result is 0.5.
            Value = from * (1f - factor) + to * factor;
        }
    }
}
