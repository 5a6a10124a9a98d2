using Telreto.UI;

namespace Telreto.ProjectD
{
    /// <summary>
    /// Plays a widget's tweener (FindTweener's, or a new one on the widget) once from the start.
    /// </summary>
    public static class MRTweenerExtensions
    {
        /// <summary>
        /// Moves the bar from the value it shows now to the given value over the duration.
        /// </summary>
        public static void TweenTo(this UIProgressBar progressBar, float value, float duration, MREasingType easingType)
        {
            MRTweener tweener = _FindOrAddTweener(progressBar);
            tweener.duration = duration;
            tweener.easingType = easingType;
            tweener.SetTweenProgressBar(progressBar.value, value);
            tweener.ResetToBeginning();
            tweener.PlayForward();
        }

        /// <summary>
        /// Counts the label from one number to the other, each shown through the format; the
        /// tweener keeps its own duration.
        /// </summary>
        public static void TweenFromTo(this UILabel label, int from, int to, string format)
        {
            MRTweener tweener = _FindOrAddTweener(label);
            tweener.SetTweenLabel(from, to, format);
            tweener.ResetToBeginning();
            tweener.PlayForward();
        }

        private static MRTweener _FindOrAddTweener(UIView view)
        {
            MRTweener tweener = view.FindTweener();
            if (tweener == null)
                tweener = view.gameObject.AddComponent<MRTweener>();

            return tweener;
        }
    }
}
