/*
 * Plays every child tweener from its start, then invokes a completion callback once the longest
 * one should have finished, or at once when the skip button is pressed.
 */
using System;
using System.Collections;
using Telreto.UI;

namespace Telreto.ProjectD.Content.Controllers
{
    public class LogoPopupController : Framework.Controllers.WindowController
    {
        private float _totalDuration = 0f;
        private Action _onFadeOutComplete;

        protected override void _OnStartSucceeded()
        {
            BindButtonClickEvent("_SkipButton", _Skip);
        }

        /// <summary>
        /// The wait equals the longest child tweener duration. With durations 1.5 and 2.0, the
        /// callback runs after 2.0 seconds; with no tweeners, it runs after a zero-second wait.
        /// </summary>
        public void Play(Action onComplete)
        {
            _onFadeOutComplete = onComplete;

            _totalDuration = 0f;
            var tweeners = GetComponentsInChildren<MRTweener>();
            foreach (var tweener in tweeners)
            {
                if (tweener.duration > _totalDuration)
                {
                    _totalDuration = tweener.duration;
                }
                tweener.ResetToBeginning();
                tweener.PlayForward();
            }
            StartCoroutine(_OnComplete());
        }

        private void _Skip()
        {
            // Stopping the coroutine first keeps a pending timed callback from running again after
            // the skip.
            StopAllCoroutines();

            if (_onFadeOutComplete != null)
            {
                _onFadeOutComplete();
            }
        }

        private IEnumerator _OnComplete()
        {
            yield return new UnityEngine.WaitForSeconds(_totalDuration);

            if (_onFadeOutComplete != null)
            {
                _onFadeOutComplete();
            }
        }
    }
}
