/*
 * Moves a transform's local position in a straight line from where it is toward a target, one step
 * per frame. TryStartMoving or TryChangeTargetPosition store the source, target, unit direction
 * and a duration equal to distance divided by speed. While a move is running and not paused,
 * Update asks _TryGetNextFramePos for the next point, writes it through _ApplyNextFramePos and
 * raises the position event. When the duration runs out the mover stops and snaps to the target.
 * Subclasses hook in through the protected virtual methods, and the previous and current points
 * kept at each step are what DetectPiercing compares.
 */
using UnityEngine;
using Telreto.MRInspector;

namespace Telreto.ProjectD.Framework
{
    public class BaseMover : MRBehaviour
    {
        #region Delegate/Events
        public event VoidEvent OnStarted;
        public event VoidEvent OnStopped;
        /// <summary>
        /// Passes CurrentPosition as read back after the write, not the value handed to
        /// _SetCurrentPosition, so it reflects what an override actually stored.
        /// </summary>
        public event VectorEvent OnCurrentPositionUpdated;
        /// <summary>
        /// Fires with the unit direction when TryChangeTargetPosition runs, or when TryStartMoving
        /// gets a new target while a move is already running.
        /// </summary>
        public event VectorEvent OnTargetDirectionUpdated;

        public delegate void VoidEvent();
        public delegate void VectorEvent(Vector3 pos);
        #endregion Delegate/Events

        #region Unity Methods
        public void Awake()
        {
            // Before Awake has run, CachedTransform falls back to transform instead of this cached
            // value.
            _cachedTransform = transform;
            _OnAwake();
        }

        public void OnEnable()
        {
            _OnEnable();
        }

        public void OnDisable()
        {
            _OnDisable();
        }

        private void Update()
        {
            if (!_isMoving)
            {
                return;
            }

            // A pause leaves _isMoving set, so this check is what holds a paused mover still.
            if (_isPaused)
            {
                return;
            }

            // On the last step _TryGetNextFramePos has already called StopMoving, so OnStopped
            // fires before the final position is applied and before _OnMoverUpdated.
            if (_TryGetNextFramePos(out _tmpNextPos))
            {
                _ApplyNextFramePos(_tmpNextPos);
                _OnMoverUpdated();
            }
        }
        #endregion Unity Methods

        #region Abstract Methods
        protected virtual void _OnAwake()
        {
        }

        protected virtual void _OnEnable()
        {
        }

        protected virtual void _OnDisable()
        {
        }

        protected virtual void _OnMoverStarted()
        {
        }

        protected virtual void _OnMoverUpdated()
        {
        }

        protected virtual void _OnMoverStopped()
        {
        }

        /// <summary>
        /// Returns true on every path here; an override can return false to skip writing a position
        /// for that frame.
        /// </summary>
        protected virtual bool _TryGetNextFramePos(out Vector3 nextFramePos)
        {
            float curFrameDelta = Time.deltaTime;

            // With a zero frame delta, as when time is scaled to zero, the current position is
            // written back unchanged and local time does not advance.
            if (curFrameDelta == 0)
            {
                nextFramePos = CurrentPosition;
                return true;
            }

            float reverseOfDuration = 1F / _movingDuration;

            // 목표에 도착하지 못했을 경우
            float curPivot = _movingLocalTime * reverseOfDuration;

            float nextPivot = curPivot + curFrameDelta * reverseOfDuration;

            if (nextPivot < 1)
            {
                EasingHelper.EasingFunction easingFunc = EasingHelper.GetEasingFunction(_easingType);

                float curEasedPivot = easingFunc(0, 1, curPivot);
                float nextEasedPivot = easingFunc(0, 1, nextPivot);

                float localTimeDelta = nextPivot - curPivot;
                float easedPivotDelta = nextEasedPivot - curEasedPivot;
                // The multiplier is eased progress gained divided by linear progress gained, so
                // speed follows the easing curve's local slope. Example: duration 2.5 s, local
                // time 1 s and delta 0.5 s give pivots 0.4 and 0.6; if the easing maps them to
                // 0.352 and 0.648, the multiplier is 0.296 / 0.2 = 1.48 and a speed of 2 moves 2 *
                // 0.5 * 1.48 = 1.48 units.
                float easingMutiplier = easedPivotDelta / localTimeDelta;
                float dirMovingAmount = _movingSpeed * curFrameDelta * easingMutiplier;
                Vector3 nextPos = CurrentPosition;
                // The step is added to the current position rather than worked out from
                // _sourcePos, so if something else moves the transform mid-move, the path shifts
                // with it.
                nextPos += (_targetDir * dirMovingAmount);

                nextFramePos = nextPos;

                _movingLocalTime += Time.deltaTime;
            }
            else
            {
                // Once the next pivot reaches 1, the move ends and the returned point is exactly
                // the target, which absorbs any drift from the summed steps.
                StopMoving();
                nextFramePos = _targetPos;
            }

            return true;
        }

        /// <summary>
        /// Each step reads CurrentPosition back as the base for the next one, so an override here
        /// pairs with an override of the virtual CurrentPosition.
        /// </summary>
        protected virtual void _SetCurrentPosition(Vector3 pos)
        {
            CachedTransform.localPosition = pos;
        }
        #endregion Abstract Methods

        #region Properties
        public Vector3 SourcePosition
        {
            get
            {
                return _sourcePos;
            }
        }

        public Vector3 TargetPosition
        {
            get
            {
                return _targetPos;
            }
        }

        public virtual Vector3 CurrentPosition
        {
            get 
            {
                return CachedTransform.localPosition;
            }
        }

        public Vector3 TargetDirection
        {
            get
            {
                return _targetDir;
            }
        }

        public bool IsMoving
        {
            get
            {
                // Reads false while paused, even though _isMoving stays true through a pause.
                return _isMoving && !_isPaused;
            }
        }

        public Transform CachedTransform
        {
            get
            {
                if (_cachedTransform == null)
                {
                    return transform;
                }

                return _cachedTransform;
            }
        }
        #endregion Properties


        #region Fields
        /// <summary>
        /// These are the last two applied points. DetectPiercing treats them as the segment covered
        /// by the most recent step.
        /// </summary>
        protected Vector3 _curFramePos      = Vector3.zero;
        protected Vector3 _prevFramePos     = Vector3.zero;
        protected float   _movingSpeed      = 1F;
        protected EasingType _easingType       = EasingType.Linear;

        // 타겟 - 시작지점 벡터 자유
        protected Vector3 _sourcePos;
        protected Vector3 _targetPos;
        protected Vector3 _targetDir;
        protected Vector3 _targetDelta;

        /// <summary>
        /// Seconds the move takes, set to distance / speed. _movingLocalTime counts up toward it
        /// and is reset to zero for each new target.
        /// </summary>
        protected float   _movingDuration   = 0F;
        protected float   _movingLocalTime  = 0F;

        protected bool    _isMoving         = false;
        protected bool    _isPaused         = false;

        Transform _cachedTransform;
        Vector3 _tmpNextPos;
        #endregion Fields

        #region Methods

        /// <summary>
        /// Takes effect on the next TryStartMoving or TryChangeTargetPosition, which use these
        /// values to compute the duration.
        /// </summary>
        public void Initialize(float movingSpeed, EasingType easingType)
        {
            _movingSpeed = movingSpeed;
            _easingType = easingType;
        }

        public void SetEasingType(EasingType easingType)
        {
            _easingType = easingType;
        }

        /// <summary>
        /// Changing speed mid-move changes the per-frame step size, because the step reads
        /// _movingSpeed. The duration fixed at the start stays the same, and the move still ends by
        /// snapping to the target.
        /// </summary>
        public void SetMovingSpeed(float movingSpeed)
        {
            _movingSpeed = movingSpeed;
        }

        public bool TryStartMoving(Vector3 targetPos, float speed, EasingType easingType)
        {
            Vector3 curPos = CurrentPosition;

            Vector3 targetDelta = targetPos - curPos;
            float targetDistance = targetDelta.magnitude;

            // Targets closer than 0.1 units are refused, and all state is left as it was,
            // including any running move.
            if (targetDistance < 0.1F)
            {
                return false;
            }

            // A speed that is not positive (or NaN) would never arrive, so the move is refused.
            if (!(speed > 0F))
            {
                return false;
            }

            _easingType = easingType;
            _movingSpeed = speed;

            _sourcePos = curPos;
            _targetPos = targetPos;
            _targetDelta = targetDelta;
            _targetDir = _targetDelta.normalized;

            // For example, a distance of 5 at speed 2 gives a duration of 2.5 seconds.
            _movingDuration = targetDistance / _movingSpeed;
            _movingLocalTime = 0F;

            // While paused, the new target is stored but the call returns false, and ResumeMoving
            // later heads for it. A running mover only announces the new direction. A stopped
            // mover starts, raising OnStarted before _OnMoverStarted.
            if (_isPaused)
            {
                return false;
            }
            else if (_isMoving)
            {
                _NotifyTargetDirectionUpdated();
            }
            else
            {
                _isMoving = true;
                _NotifyStarted();
                _OnMoverStarted();
            }

            return true;
        }

        private void _ApplyNextFramePos(Vector3 nextFramePos)
        {
            // The history is shifted before the write, so DetectPiercing compares the previous
            // point with the newest one.
            _prevFramePos = _curFramePos;
            _curFramePos = nextFramePos;

            _SetCurrentPosition(nextFramePos);
            _NotifyCurrentPositionUpdated();
        }

        /// <summary>
        /// Restarts from the current position toward the stored target with a fresh duration, and
        /// the easing begins again from zero. If the pause interrupted a running move, _isMoving is
        /// still set, so this raises OnTargetDirectionUpdated rather than OnStarted.
        /// </summary>
        public virtual void ResumeMoving()
        {
            _isPaused = false;
            TryStartMoving(_targetPos, _movingSpeed, _easingType);
        }

        public virtual void PauseMoving()
        {
            // Notifies only when a move is running and not already paused, so repeated pauses
            // raise OnStopped once. _isMoving stays set for ResumeMoving.
            if (IsMoving)
            {
                _NotifyStopped();
                _OnMoverStopped();
            }

            _isPaused = true;
        }

        public void StopMoving()
        {
            if (_isMoving)
            {
                _isMoving = false;
                _NotifyStopped();
                _OnMoverStopped();
            }
        }

        public virtual void ResetPosition()
        {
            // Both history points are set to the same position, so DetectPiercing sees a
            // zero-length step and the next step starts from here.
            _curFramePos = CurrentPosition;
            _prevFramePos = _curFramePos;

            _SetCurrentPosition(_curFramePos);
            _NotifyCurrentPositionUpdated();
        }

        public virtual void InitPosition(Vector3 position)
        {
            _curFramePos = position;
            _prevFramePos = _curFramePos;

            _SetCurrentPosition(_curFramePos);
            _NotifyCurrentPositionUpdated();
        }

        public bool DetectPiercing(Vector3 testPos)
        {
            // Vector3.Angle returns 0 to 180 degrees, and an angle at testPos of 90 or more places
            // testPos within the sphere whose diameter is the last step. Example: previous
            // (0,0,0), current (2,0,0) and test (1,0,0) give directions (1,0,0) and (-1,0,0), an
            // angle of 180, so the result is true.
            Vector3 prevDir = testPos - _prevFramePos;
            Vector3 curDir = testPos - _curFramePos;
            float angle = Vector3.Angle(prevDir, curDir);

            if (angle >= 90 || angle <= -90)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Leaves the moving and paused flags alone and uses the stored speed, so it works mid-move
        /// or while paused. Like TryStartMoving, it refuses targets less than 0.1 units away.
        /// </summary>
        public bool TryChangeTargetPosition(Vector3 targetPos)
        {
            Vector3 curPos = CurrentPosition;

            Vector3 targetDelta = targetPos - curPos;
            float targetDistance = targetDelta.magnitude;

            if (targetDistance < 0.1F)
            {
                return false;
            }

            Vector3 targetDir = targetDelta.normalized;

            _sourcePos = curPos;
            _targetPos = targetPos;
            _targetDelta = targetDelta;
            _targetDir = targetDir;

            _movingDuration = targetDistance / _movingSpeed;
            _movingLocalTime = 0F;
            _NotifyTargetDirectionUpdated();

            return true;
        }
        #endregion Methods

        #region NotifyMethods
        protected void _NotifyStarted()
        {
            // Invoking an event with no subscribers would throw a NullReferenceException, which is
            // why every notifier below returns early on null.
            if (OnStarted == null)
            {
                return;
            }

            OnStarted();            
        }

        protected void _NotifyStopped()
        {
            if (OnStopped == null)
            {
                return;
            }

            OnStopped();
        }

        protected void _NotifyCurrentPositionUpdated()
        {
            if (OnCurrentPositionUpdated == null)
            {
                return;
            }

            OnCurrentPositionUpdated(CurrentPosition);
        }

        protected void _NotifyTargetDirectionUpdated()
        {
            if (OnTargetDirectionUpdated == null)
            {
                return;
            }

            OnTargetDirectionUpdated(TargetDirection);
        }
        #endregion NotifyMethods
        
    }
}
