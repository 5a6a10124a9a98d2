/*
 * Tween attribute that animates the fillAmount of a UI2DSprite on the bound object or, failing
 * that, the first one among its children.
 */
using UnityEngine;

namespace Telreto.UI
{
    [System.Serializable]
    public class MRTweenFillRadius : MRTweenAttr
    {
        [SerializeField]
        public float from;
        [SerializeField]
        public float to;

        public override MRTweenType type
        {
            get { return MRTweenType.FillRadius; }
        }

        private UI2DSprite mSprite = null;

        public UI2DSprite cachedSprite
        {
            get { return mSprite; }
        }

        public override void BindGameObject(GameObject go)
        {
            mSprite = go.GetComponent<UI2DSprite>();

            if (mSprite == null)
            {
                mSprite = go.GetComponentInChildren<UI2DSprite>();
            }
        }

        public float value
        {
            get
            {
                return mSprite.fillAmount;
            }
            set
            {
                // Writes are skipped when no sprite is bound, while reads need one.
                if (mSprite == null) return;
                mSprite.fillAmount = value;
            }
        }

        public override void ApplyFactor(float factor, bool isFinished)
        {
            // Unclamped blend, so a factor above 1 overshoots to. With from 0, to 1 and factor
            // 0.25 a quarter is filled.
            value = from * (1f - factor) + to * factor;
        }
    }
}
