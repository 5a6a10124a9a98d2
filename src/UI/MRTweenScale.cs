/*
 * Tween attribute that scales the bound transform and can ask an enclosing UITable to lay itself
 * out again while the scale changes.
 */
using UnityEngine;

namespace Telreto.UI
{
    [System.Serializable]
    public class MRTweenScale : MRTweenAttr
    {
        [SerializeField]
        public Vector3 from = Vector3.one;
        [SerializeField]
        public Vector3 to = Vector3.one;
        [SerializeField]
        public bool updateTable;

        public override MRTweenType type
        {
            get { return MRTweenType.Scale; }
        }

        private Transform mTrans;
        private UITable mTable;

        public override void BindGameObject(GameObject go)
        {
            mTrans = go.transform;

            // When updateTable is set but no UITable exists among the parents, the flag is cleared
            // so ApplyFactor never uses a missing table.
            if (updateTable)
            {
                mTable = NGUITools.FindInParents<UITable>(go);

                if (mTable == null)
                {
                    this.updateTable = false;
                    return;
                }
            }
        }

        public Vector3 value
        {
            get { return mTrans.localScale; }
            set { mTrans.localScale = value; }
        }

        public override void ApplyFactor(float factor, bool isFinished)
        {
            // Unclamped blend: with from (1,1,1), to (2,2,2) and factor 0.5 the result is
            // (1.5,1.5,1.5).
            value = from * (1f - factor) + to * factor;

            if (updateTable)
            {
                // Asks for a table reposition on every step, so the neighbouring rows follow the
                // changing size.
                mTable.repositionNow = true;
            }
        }
    }
}
