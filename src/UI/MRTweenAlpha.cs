using UnityEngine;

namespace Telreto.UI
{
    /// <summary>
    /// Tweens the alpha of the NGUI widget or panel on the bound object, or of the first one under
    /// it.
    /// </summary>
    [System.Serializable]
    public class MRTweenAlpha : MRTweenAttr
    {
        [SerializeField]
        public float from = 1f;
        [SerializeField]
        public float to = 1f;

        public override MRTweenType type
        {
            get { return MRTweenType.Alpha; }
        }

        private UIRect mRect = null;

        public override void BindGameObject(GameObject go)
        {
            mRect = go.GetComponent<UIRect>();
            // Children are searched only when the object itself has no UIRect.
            if (mRect == null)
            {
                mRect = go.GetComponentInChildren<UIRect>();
            }
        }

        public override void ApplyFactor(float factor, bool isFinished)
        {
            // Does nothing while no widget or panel is bound.
            if (mRect == null) return;
            // Unclamped linear blend, e.g. from 0, to 1, factor 0.25 gives an alpha of 0.25.
            mRect.alpha = from * (1f - factor) + to * factor;
        }
    }
}
