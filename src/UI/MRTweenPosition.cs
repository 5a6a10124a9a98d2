/*
 * Tween attribute that moves the bound transform's localPosition in a straight line from from to
 * to.
 */
using UnityEngine;

namespace Telreto.UI
{
    [System.Serializable]
    public class MRTweenPosition : MRTweenAttr
    {
        [SerializeField]
        public Vector3 from = Vector3.one;
        [SerializeField]
        public Vector3 to = Vector3.one;
        [SerializeField]
        public bool updateTable;

        public override MRTweenType type
        {
            get { return MRTweenType.Position; }
        }

        private Transform mTrans;

        public override void BindGameObject(GameObject go)
        {
            mTrans = go.transform;
        }

        public Vector3 value
        {
            get { return mTrans.localPosition; }
            set { mTrans.localPosition = value; }
        }

        public override void ApplyFactor(float factor, bool isFinished)
        {
            // Unclamped blend: with from (0,0,0), to (10,0,0) and factor 0.5 the result is
            // (5,0,0).
            value = from * (1f - factor) + to * factor;
        }
    }
}
