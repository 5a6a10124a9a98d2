/*
 * Extension helpers that find an MRTweener on a view and hook EventDelegate callbacks, with bound
 * arguments, to its finish events. Both binding methods build the delegate the same way, putting
 * each extra argument into the parameter slot with the same index. They differ only in which list
 * receives the delegate.
 */
using UnityEngine;

namespace Telreto.ProjectD
{
    public static class MRTweenerHelper
    {

        /// <summary>
        /// Checks the view's own GameObject first and falls back to the first tweener found in its
        /// children. Returns null when neither has one.
        /// </summary>
        public static Telreto.UI.MRTweener FindTweener(this UIView view)
        {
            Telreto.UI.MRTweener tweener = null;
            tweener = view.gameObject.GetComponent<Telreto.UI.MRTweener>();
            if (tweener == null)
            {
                tweener = view.gameObject.GetComponentInChildren<Telreto.UI.MRTweener>();
            }
            return tweener;
        }

        public static void BindOnFinishedEvent(this Telreto.UI.MRTweener tweener, MonoBehaviour receiver, string methodName, params object[] vargs)
        {
            EventDelegate del = new EventDelegate(receiver, methodName);
            // Argument i fills parameter slot i, so arguments must follow the target method's
            // parameter order. None may be null, because GetType is called on each.
            for (int i = 0; i != vargs.Length; ++i)
            {
                var obj = vargs[i];
                EventDelegate.Parameter p = new EventDelegate.Parameter();
                p.obj = obj;
                p.expectedType = obj.GetType();
                del.parameters[i] = p;
            }

            EventDelegate.Add(tweener.onFinished, del);
        }

        public static void StopTweenLabel(UILabel label, int to, string format)
        {
            var tweener = MRTweenerHelper.FindTweener(label);
            tweener.enabled = false;
            // Stopping the label's coroutines ends any break count that MRTweenText runs on it, so
            // the label is left showing to, formatted with format.
            label.StopAllCoroutines();
            label.text = string.Format(format, to);
        }

        public static void BindLabelBreakFinishedEvent(Telreto.UI.MRTweener tweener, MonoBehaviour receiver, string methodName, params object[] vargs)
        {
            EventDelegate del = new EventDelegate(receiver, methodName);
            for (int i = 0; i != vargs.Length; ++i)
            {
                var obj = vargs[i];
                EventDelegate.Parameter p = new EventDelegate.Parameter();
                p.obj = obj;
                p.expectedType = obj.GetType();
                del.parameters[i] = p;
            }

            tweener.AddTweenLabelBreakFinished(del);
        }
    }
}
