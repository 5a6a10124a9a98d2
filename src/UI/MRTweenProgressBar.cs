/*
 * Tween attribute that sets a UIProgressBar's value by blending from and to. The bar is bound from
 * the object itself or its first child.
 */
using UnityEngine;

namespace Telreto.UI
{
    [System.Serializable]
    public class MRTweenProgressBar : MRTweenAttr
    {
        [SerializeField]
        public float from;
        [SerializeField]
        public float to;

        public override MRTweenType type
        {
            get { return MRTweenType.Progress; }
        }

        private UIProgressBar mProgressBar = null;

        public UIProgressBar cachedProgressBar
        {
            get { return mProgressBar; }
        }

        public override void BindGameObject(GameObject go)
        {
            mProgressBar = go.GetComponent<UIProgressBar>();

            if (mProgressBar == null)
            {
                mProgressBar = go.GetComponentInChildren<UIProgressBar>();
            }
        }

        public float value
        {
            get
            {
                return mProgressBar.value;
            }
            set
            {
                // Writes are skipped when no bar is bound, while reading the value needs one.
                if (mProgressBar == null) return;
                mProgressBar.value = value;
            }
        }

        public override void ApplyFactor(float factor, bool isFinished)
        {
            // Unclamped blend. For example, from 1, to 0 and factor 0.25 give 0.75.
            value = from * (1f - factor) + to * factor;
        }
    }
}
