/*
 * Shakes a target's local position around a resting point for a set duration. The offset's size
 * comes from an easing curve over normalized time. StartShaking saves the resting position and
 * restarts the clock. Update then sets the target each frame to that position plus a random point
 * inside a sphere scaled by the eased intensity. Once the duration has run out, Update puts the
 * resting position back. The Inspector-hidden settings are changed through the setters.
 */
using UnityEngine;

namespace Telreto.ProjectD.Functors
{
    public class Vibrator : MonoBehaviour
    {
        [SerializeField] private Transform _targetTransform = null;

        [HideInInspector] [SerializeField] private MREasingType _easingType = MREasingType.SineEaseInOut;
        [SerializeField] [HideInInspector] private AnimationCurve _easingCurve = null;
        [HideInInspector] [SerializeField] private float _maxIntensity = 5.0f;
        [HideInInspector] [SerializeField] private float _duration = 1f;

        private Vector3 _oldPosition = Vector3.zero;
        private float _localTime = 0f;
        private bool _isShaking = false;

        public float MaxIntensity { get { return _maxIntensity; } }
        public float Duration { get { return _duration; } }
        public MREasingType EasingType { get { return _easingType; } }
        public AnimationCurve EasingCurve { get { return _easingCurve; } }

        public void OnHit()
        {
            StartShaking();
        }

        public void Update()
        {
            _UpdateShaking();
        }

        public void SetEasingType(MREasingType easingType)
        {
            _easingType = easingType;
        }

        public void SetEasingCurve(AnimationCurve easingCurve)
        {
            _easingCurve = easingCurve;
        }

        public void SetIntensity(float intensity)
        {
            _maxIntensity = intensity;
        }

        public void SetDuration(float duration)
        {
            _duration = duration;
        }

        /// <summary>
        /// When already shaking, the earlier backup is kept, because the current position still
        /// holds a random offset. Only the clock restarts.
        /// </summary>
        public void StartShaking()
        {
            if (_isShaking == false)
            {
                _isShaking = true;

                _BackupTargetTransform();
            }

            _localTime = 0f;
        }

        private void _UpdateShaking()
        {
            if (_isShaking == false)
            {
                return;
            }

            // The end check comes before time advances, so the last shaking frame can use a
            // normalTime slightly above 1, and restoration happens on the following frame.
            if (_localTime >= _duration)
            {
                _RestoreTargetTransform();

                _isShaking = false;

                return;
            }

            _localTime += Time.deltaTime;

            var normalTime = _localTime / _duration;
            float easedT = _GetProgress(normalTime);

            // With the default intensity of 5 and an eased value of 0.25, the target moves up to
            // 1.25 units from rest.
            float intensity = easedT * _maxIntensity;

            _targetTransform.localPosition = _oldPosition + (UnityEngine.Random.insideUnitSphere * intensity);
        }

        private float _GetProgress(float normalTime)
        {
            // A custom curve is used as-is, so the curve itself must describe the intensity factor
            // over normalized time.
            if (_easingType == MREasingType.Custom)
            {
                return _easingCurve.Evaluate(normalTime);
            }

            MREasingFunctions.EasingFunction easingFunction = MREasingFunctions.GetFunction(_easingType);

            // A built-in easing value is inverted: if it rises from 0 to 1, the factor falls from
            // 1 to 0, so the shake fades out.
            return 1 - easingFunction(0, 1, normalTime);
        }

        private void _BackupTargetTransform()
        {
            if (_targetTransform == null)
            {
                return;
            }

            _oldPosition = _targetTransform.localPosition;
        }

        private void _RestoreTargetTransform()
        {
            _targetTransform.localPosition = _oldPosition;
        }
    }
}
