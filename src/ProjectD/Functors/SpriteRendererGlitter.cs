/*
 * Animates a SpriteRenderer's color along a gradient over a fixed duration, repeats for a set
 * number of passes, then calls a completion callback. Play arms the state, and Update advances it
 * each frame, sampling the gradient forward or backward by normalized time. The renderer's color
 * captured in Awake lets Reset restore it. Stop only halts the animation and leaves the last color
 * shown.
 */
using UnityEngine;

namespace Telreto.ProjectD.Functors
{
    public class SpriteRendererGlitter : MonoBehaviour
    {
        [SerializeField] private SpriteRenderer _target = null;
        [SerializeField] private Gradient _colorOverLife = null;
        [SerializeField] private float _duration = 0.3f;
        /// <summary>
        /// The loop count is checked after the increment, so 0 and 1 both give a single pass.
        /// </summary>
        [SerializeField] private int _loopCount = 1;

        private Color _originColor = Color.white;
        private float _playedTime = 0;
        private int _curLoopNum = 0;
        private bool _isPlaying = false;
        private bool _isForward = true;

        public System.Action OnComplete;

        public void Awake()
        {
            if (_target == null)
            {
                return;
            }

            _originColor = _target.color;
        }

        public void Play(System.Action onComplete)
        {
            Play(onComplete, true);
        }

        public void Play(System.Action onComplete, bool forward)
        {
            if (_target == null)
            {
                return;
            }

            _isForward = forward;

            OnComplete = onComplete;

            // Restarting clears progress and replaces any earlier callback, so a pending
            // completion from a previous Play is dropped.
            _curLoopNum = 0;
            _playedTime = 0;
            _isPlaying = true;
        }

        public void PlayForward(System.Action onComplete)
        {
            Play(onComplete, true);
        }

        public void PlayReverse(System.Action onComplete)
        {
            Play(onComplete, false);
        }

        public void Stop()
        {
            if (_target == null)
            {
                return;
            }

            // Clearing the callback means a stopped animation never reports completion.
            OnComplete = null;

            _curLoopNum = 0;
            _isPlaying = false;
        }

        /// <summary>
        /// Reset leaves _isPlaying untouched, so a running animation continues from the start with
        /// the original color.
        /// </summary>
        public void Reset()
        {
            if (_target == null)
            {
                return;
            }

            _playedTime = 0;
            _curLoopNum = 0;
            _target.color = _originColor;
        }

        /// <summary>
        /// Both color keys become the same color, so afterwards only the existing alpha keys vary
        /// over the animation. _colorOverLife must be assigned.
        /// </summary>
        public void SetColor(Color color)
        {
            // Change the first color key and last color key.
            var colorKeys = new GradientColorKey[2];
            colorKeys[0].color = color;
            colorKeys[0].time = 0;
            colorKeys[1].color = color;
            colorKeys[1].time = 1;

            // override
            _colorOverLife.SetKeys(colorKeys, _colorOverLife.alphaKeys);
        }

        public void Update()
        {
            if (_target == null)
            {
                return;
            }

            if (_isPlaying == false)
            {
                return;
            }

            _playedTime += Time.deltaTime;

            // The frame that reaches the end writes no color; the previous frame's sample stays
            // visible.
            if (_playedTime >= _duration)
            {
                _curLoopNum++;
                if (_curLoopNum < _loopCount)
                {
                    // Any overshoot past the duration is discarded. With duration 0.3 and loop
                    // count 2, completion comes after about 0.6 seconds of play.
                    _playedTime = 0;

                    return;
                }

                // The callback is taken before Stop, because Stop clears OnComplete.
                var onComplete = OnComplete;

                Stop();

                if (onComplete != null)
                {
                    onComplete();
                }

                return;
            }

            // With 0.06 seconds played of 0.3, normalTime is 0.2: forward samples 0.2 and reverse
            // samples 0.8.
            float normalTime = _playedTime / _duration;
            Color color = _colorOverLife.Evaluate(_isForward ? normalTime : 1f - normalTime);
            _target.color = color;
        }
    }
}
