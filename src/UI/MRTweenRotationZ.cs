/*
 * Tween attribute that turns the bound transform around the world Z axis by setting its z Euler
 * angle.
 */
using UnityEngine;

namespace Telreto.UI
{
    [System.Serializable]
    public class MRTweenRotationZ : MRTweenAttr
    {
        [SerializeField]
        public float from;
        [SerializeField]
        public float to;

        public override MRTweenType type
        {
            get { return MRTweenType.RotationZ; }
        }

        private Transform mTrans;

        public override void BindGameObject(GameObject go)
        {
            mTrans = go.transform;
        }

        public float value
        {
            get { return mTrans.eulerAngles.z; }
            // Keeps the current x and y angles and replaces only z.
            set { mTrans.eulerAngles = new Vector3(mTrans.eulerAngles.x, mTrans.eulerAngles.y, value); }
        }

        public override void ApplyFactor(float factor, bool isFinished)
        {
            // Degrees blend linearly, so going from 10 to 350 sweeps 340 degrees instead of
            // wrapping by -20.
            value = from * (1f - factor) + to * factor;
        }
    }
}
