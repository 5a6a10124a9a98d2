/*
 * Drives a horizontally scrolling menu camera from three inputs each frame, in a fixed order: an
 * eased slide toward a target x, mouse or touch drags, and device tilt. Drags move x directly. On
 * release, a drag starts a slide that carries on in the same direction, and a new press cancels
 * any running slide. Drags and slides share the _leftEnd/_rightEnd clamp and do nothing while the
 * bound WindowManager has a window open. BindWindowManager must therefore be called before the
 * first drag or slide step.
 */
using UnityEngine;
using Telreto.ProjectD.Framework.Managers;

namespace Telreto.ProjectD.Framework.Controllers
{
    [RequireComponent(typeof(Camera))]
    public class OutGameCameraController : BaseBehaviour
    {
        Transform _cachedCameraTransform;

        /// <summary>
        /// World units moved per screen pixel of drag: 0.02 turns a 100-pixel drag into 2 units,
        /// opposite to the finger.
        /// </summary>
        [SerializeField]
        float _dragAmount = 0.02f;

        /// <summary>
        /// Scales the last frame's pointer movement into the extra distance of the release slide:
        /// with 0.1, a 30-pixel final step slides 3 more units.
        /// </summary>
        [SerializeField]
        float _elasticAmount = 0.1f;

        Vector3 _prevInputPos;
        Vector3 _curInputPos;

        readonly float MIN_ELASTIC_TIME = 0.25f;

        /// <summary>
        /// Camera travel for 90 degrees of tilt, x for yaw and y for pitch; y is also the
        /// half-range allowed around the starting height.
        /// </summary>
        [SerializeField]
        Vector2 _movement = new Vector2(2f, 1f);

        [SerializeField]
        float _slideDuration = 1f;

        [SerializeField]
        EasingType _slideEasingType = EasingType.CircEaseOut;

        Vector3 _initialPos;
        Quaternion _prevAttitude;
        WindowManager _windowManager;

        bool _isMoving = false;
        /// <summary>
        /// Start effectively unbounded until SetHorizontalLimit supplies real ends.
        /// </summary>
        float _leftEnd = int.MinValue;
        float _rightEnd = int.MaxValue;
        float _targetPosition;
        /// <summary>
        /// _prevPosition is the x where the current slide began and _targetPosition is where it
        /// ends; _slideTime counts seconds elapsed in it.
        /// </summary>
        float _prevPosition;
        float _curTargetPosition;
        float _slideTime;

        protected override void _OnAwake()
        {
            _CacheComponents();
            _RegisterEvents();

            // The starting local position anchors the vertical tilt range.
            _initialPos = transform.localPosition;
            // Seeding with the current attitude keeps the first _UpdateGyro from applying the
            // whole device orientation as one jump.
            _prevAttitude = Input.gyro.attitude;
        }

        protected override void _OnDestroy()
        {
            _UnregisterEvents();
        }

        void Update()
        {
            // Sliding runs before touch handling, so on the frame a press begins, the slide still
            // takes one last step before being cancelled.
            _UpdateCameraSliding();
            _UpdateTouchInput();
            _UpdateGyro();
        }

        void _UpdateGyro()
        {
            // Rotation since last frame as Euler angles in 0..360; yaw (y) drives horizontal
            // motion and pitch (x) drives vertical motion.
            Vector3 deltaEuler = (Quaternion.Inverse(_prevAttitude) * Input.gyro.attitude).eulerAngles;
            _prevAttitude = Input.gyro.attitude;
            float x = deltaEuler.y;
            float y = deltaEuler.x;
            // Folds angles into -180..180 so small backward tilts are negative: 350 becomes -10, a
            // shift of -10/90*2 ≈ -0.22 with the default movement.
            if (x > 180f)
                x -= 360f;
            if (y > 180f)
                y -= 360f;
            Vector3 pos = transform.position;
            pos.x = Mathf.Clamp(pos.x + (x / 90f) * _movement.x, _leftEnd, _rightEnd);
            // Vertical motion stays within _initialPos.y ± _movement.y, for example 0..2 when
            // starting at y = 1 with the default 1.
            pos.y = Mathf.Clamp(pos.y + (y / 90f) * _movement.y, _initialPos.y - _movement.y, _initialPos.y + _movement.y);
            transform.position = pos;
        }

        void _UpdateTouchInput()
        {
            if (IsTouchStart == true)
            {
                // A new press stops any slide and starts the delta at zero.
                _isMoving = false;

                _prevInputPos = Input.mousePosition;
                _curInputPos = Input.mousePosition;
            }

            if (IsTouched == true)
            {
                _prevInputPos = _curInputPos;
                _curInputPos = Input.mousePosition;

                // Negated so the camera moves against the finger and the scene appears to follow
                // it.
                _MoveCamera(_inputDelta.x * _dragAmount * -1);
            }

            if (IsTouchEnd == true)
            {
                _prevInputPos = _curInputPos;
                _curInputPos = Input.mousePosition;

                _MoveCamera(_inputDelta.x * _dragAmount * -1);
                // The release target extrapolates the final frame's movement: camera x 5, a last
                // delta of +20 px and elastic 0.1 give a slide to 3, which StartMove then clamps.
                float xIndex = _cachedCameraTransform.transform.localPosition.x - _inputDelta.x * _elasticAmount;
                StartMove(xIndex);
            }
        }

        void _UpdateKeyboardInput()
        {
            
        }

        bool IsTouchStart { get { return Input.GetMouseButtonDown(0); } }
        bool IsTouched { get { return Input.GetMouseButton(0); } }
        bool IsTouchEnd { get { return Input.GetMouseButtonUp(0); } }
        Vector3 _inputDelta { get { return _curInputPos - _prevInputPos; } }

        void _CacheComponents()
        {
            _cachedCameraTransform = transform;
        }

        /// <summary>
        /// Only subtracts the camera position; rotation and projection play no part.
        /// </summary>
        public Vector3 TransformWorldToCameraSpace(Vector3 worldPos)
        {
            return worldPos - _cachedCameraTransform.position;
        }

        public void BindWindowManager(WindowManager windowManager)
        {
            _windowManager = windowManager;
        }

        void _RegisterEvents()
        {
        }

        void _UnregisterEvents()
        {
        }
        
        /// <summary>
        /// Instant moves jump at once. Otherwise the slide state is reset and _UpdateCameraSliding
        /// eases from the current x to the clamped target over _slideDuration.
        /// </summary>
        public void StartMove(float pos, bool instant = false)
        {
            if (instant == true)
            {
                _Move(pos);
            }
            else
            {
                _isMoving = true;

                _targetPosition = Mathf.Clamp(pos, _leftEnd, _rightEnd);
                _prevPosition = transform.localPosition.x;
                _curTargetPosition = transform.localPosition.x;
                _slideTime = 0f;
            }
        }

        void _Move(float pos)
        {
            // Ignored while a window is open; the clamp keeps direct positions inside the
            // horizontal limits.
            if (_windowManager.HasOpenWindow() == true)
                return;

            Vector3 pre = _cachedCameraTransform.localPosition;
            Vector3 cur = pre;

            cur.x = pos;
            cur.x = Mathf.Clamp(cur.x, _leftEnd, _rightEnd);

            _cachedCameraTransform.localPosition = cur;
        }

        void _UpdateCameraSliding()
        {
            if (_isMoving == false)
                return;

            float deltaTime = Time.deltaTime;
            // A zero frame time, as when paused, leaves the slide untouched.
            if (deltaTime == 0f)
                return;

            var easingFunction = EasingHelper.GetEasingFunction(_slideEasingType);
            float invDuration = 1f / _slideDuration;
            // Progress is normalized: with duration 1, 0.5 s elapsed and a 0.1 s frame, curTime is
            // 0.6 and the camera goes to that eased fraction of the start-to-target distance.
            float prevTime = _slideTime * invDuration;
            float curTime = prevTime + (deltaTime * invDuration);

            if (curTime < 1f)
            {
                float value = easingFunction(0f, 1f, curTime);
                float delta = (_targetPosition - _prevPosition);
                _curTargetPosition = delta * value + _prevPosition;
                _Move(_curTargetPosition);

                // _Move ignores the step while a window is open, but the clock still advances, so
                // a slide can end without having moved.
                _slideTime += deltaTime;
            }
            else
            {
                // Snapping to the target on the last step keeps the slide from ending short of it
                // when curTime overshoots 1.
                _Move(_targetPosition);
                _isMoving = false;
            }
        }

        void _MoveCamera(float delta)
        {
            if (_windowManager.HasOpenWindow() == true)
                return;

            Vector3 pre = _cachedCameraTransform.localPosition;
            Vector3 cur = pre;

            cur.x = cur.x + delta;
            cur.x = Mathf.Clamp(cur.x, _leftEnd, _rightEnd);

            _cachedCameraTransform.localPosition = cur;
        }
        
        public void SetHorizontalLimit(float leftEnd, float rightEnd)
        {
            _leftEnd = leftEnd;
            _rightEnd = rightEnd;
        }
    }
}
