/*
 * Tween attribute that blends a color from from to to and pushes it to whichever UIWidget,
 * renderer material or Light the bound object carries.
 */
using UnityEngine;

namespace Telreto.UI
{
    [System.Serializable]
    public class MRTweenColor : MRTweenAttr
    {
        [SerializeField]
        public Color from = Color.white;		// Starting color
        [SerializeField]
        public Color to = Color.white;		// Ending color

        public override MRTweenType type
        {
            get { return MRTweenType.Color; }
        }

        private UIWidget mWidget;
        private Material mMat;
        private Light mLight;

        public override void BindGameObject(GameObject go)
        {
            mWidget = go.GetComponent<UIWidget>();
            Renderer ren = go.GetComponent<Renderer>();
            // Renderer.material returns the renderer's own material instance, so tinting leaves
            // the shared asset unchanged.
            if (ren != null) mMat = ren.material;
            mLight = go.GetComponent<Light>();

            // Falls back to a child widget only when the object itself has none of the three
            // targets.
            if (mWidget == null && mMat == null && mLight == null) mWidget = go.GetComponentInChildren<UIWidget>();
        }

        public Color value
        {
            get
            {
                // Reads in the order widget, light, material, and returns black when nothing is
                // bound. The setter writes to every bound target.
                if (mWidget != null) return mWidget.color;
                else if (mLight != null) return mLight.color;
                else if (mMat != null) return mMat.color;
                return Color.black;
            }
            set
            {
                if (mWidget != null) mWidget.color = value;
                if (mMat != null) mMat.color = value;
                if (mLight != null)
                {
                    mLight.color = value;
                    // Turns the light off when r+g+b is 0.01 or less, so tweening to black
                    // disables it.
                    mLight.enabled = (value.r + value.g + value.b) > 0.01f;
                }
            }
        }

        public override void ApplyFactor(float factor, bool isFinished)
        {
            // Color.Lerp clamps factor to the range 0 to 1, unlike the plain blends used by the
            // other attributes.
            value = Color.Lerp(from, to, factor);
        }
    }
}
