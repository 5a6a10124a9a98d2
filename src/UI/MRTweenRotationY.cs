/*
 * Tween attribute that turns the bound transform around the world Y axis by setting its y Euler
 * angle.
 */
using UnityEngine;

namespace Telreto.UI
{
    [System.Serializable]
    public class MRTweenRotationY : MRTweenAttr
    {
        [SerializeField]
        public float from;
        [SerializeField]
        public float to;

        public override MRTweenType type
        {
            get { return MRTweenType.RotationY; }
        }

        private Transform mTrans;

        public override void BindGameObject(GameObject go)
        {
            mTrans = go.transform;
        }

        public float value
        {
            get { return mTrans.eulerAngles.y; }
            set { 
                // Rebuilds the world Euler angles and keeps x and z, so only yaw changes.
                mTrans.eulerAngles = new Vector3(mTrans.eulerAngles.x, value, mTrans.eulerAngles.z);
            }
        }

        public override void ApplyFactor(float factor, bool isFinished)
        {
            // Degrees blend linearly, so going from 0 to 270 turns the long way instead of the
            // short -90.
            value = from * (1f - factor) + to * factor;
        }
    }
}
