/*
 * Moves an object between hex cells on top of BaseMover. Coordinates become cell-center positions
 * for the base movement, each frame advances along the target direction at an eased speed, and
 * after each update the current and previous cells are refreshed from the position. EstimateCoord
 * uses these cells to guess which cell the mover is effectively in while it travels.
 */
using UnityEngine;
namespace Telreto.ProjectD.Framework {
    public class HexMover : BaseMover {
        [HideInInspector]
        [SerializeField]
        private HexCoord2 _targetCoord = HexCoord2.ZERO;
        private HexCoord2 _curFrameCoord = HexCoord2.ZERO;
        /// <summary>
        /// The last different cell before the current one; it changes only when the mover crosses
        /// into a new cell, not every frame.
        /// </summary>
        private HexCoord2 _prevFrameCoord = HexCoord2.ZERO;
        protected override void _OnEnable() {
            _curFramePos = CurrentPosition;
            _prevFramePos = _curFramePos;
            _curFrameCoord.SetPosition3(_curFramePos);
            _prevFrameCoord = _curFrameCoord;
        }
        protected override void _OnMoverUpdated() {
            _UpdateFrameCoords();
        }
        /// <summary>
        /// Unlike _OnEnable, this snaps to the center of the current cell, keeping z, and sets the
        /// target to that same cell.
        /// </summary>
        public override void ResetPosition() {
            _curFramePos = CurrentPosition;
            _prevFramePos = _curFramePos;
            _curFrameCoord.SetPosition3(_curFramePos);
            _prevFrameCoord = _curFrameCoord;
            _targetCoord = _curFrameCoord;
            Vector3 snappedPos = _curFrameCoord.ExtractPosition3(_curFramePos.z);
            _SetCurrentPosition(snappedPos);
            _NotifyCurrentPositionUpdated();
        }
        public void InitCoord(HexCoord2 coord) {
            _curFrameCoord = coord;
            _prevFrameCoord = _curFrameCoord;
            _targetCoord = _curFrameCoord;
            _curFramePos = _curFrameCoord.ExtractPosition3();
            _prevFramePos = _curFramePos;
            _SetCurrentPosition(_curFramePos);
            _NotifyCurrentPositionUpdated();
        }
        public override void InitPosition(Vector3 position) {
            HexCoord2 coord = new HexCoord2(position);
            _curFrameCoord = coord;
            _prevFrameCoord = _curFrameCoord;
            _targetCoord = _curFrameCoord;
            _curFramePos = _curFrameCoord.ExtractPosition3();
            _prevFramePos = _curFramePos;
            _SetCurrentPosition(_curFramePos);
            _NotifyCurrentPositionUpdated();
        }
        public bool TryStartMoving(HexCoord2 targetCoord) {
            return TryStartMoving(targetCoord, _movingSpeed, _easingType);
        }
        /// <summary>
        /// The target coordinate is stored before the base call and kept whether or not movement
        /// starts.
        /// </summary>
        public bool TryStartMoving(HexCoord2 targetCoord, float movingSpeed, EasingType easingType) {
            _targetCoord = targetCoord;
            Vector3 targetPos = targetCoord.ExtractPosition3();
            if (!base.TryStartMoving(targetPos, movingSpeed, easingType)) {
                return false;
            }
            return true;
        }
        public bool TryStartMoving(HexCoord2 targetCoord, EasingType easingType) {
            // The negated comparison makes a NaN speed fail, along with zero or negative speeds.
            if (!(_movingSpeed > 0f)) {
                return false;
            }
            return TryStartMoving(targetCoord, _movingSpeed, easingType);
        }
        public bool TryChangeTargetCoord(HexCoord2 targetCoord) {
            if (_curFrameCoord.Equals(targetCoord)) {
                return false;
            }
            _targetCoord = targetCoord;
            Vector3 targetPos = targetCoord.ExtractPosition3();
            if (!TryChangeTargetPosition(targetPos)) {
                return false;
            }
            return true;
        }
        protected override bool _TryGetNextFramePos(out Vector3 nextFramePos) {
            float deltaTime = Time.deltaTime;
            // With zero delta time, as when time is paused, the mover stays put and its elapsed
            // time doesn't advance.
            if (deltaTime == 0f) {
                nextFramePos = CurrentPosition;
                return true;
            }
            float invDuration = 1f / _movingDuration;
            float prevRatio = _movingLocalTime * invDuration;
            float nextRatio = prevRatio + deltaTime * invDuration;
            if (nextRatio < 1f) {
                EasingHelper.EasingFunction easingFunction = EasingHelper.GetEasingFunction(_easingType);
                float prevEased = easingFunction(0f, 1f, prevRatio);
                float nextEased = easingFunction(0f, 1f, nextRatio);
                float ratioDelta = nextRatio - prevRatio;
                float easedDelta = nextEased - prevEased;
                // Scales the base speed by the easing curve's average slope over this frame.
                // Example: duration 2, elapsed 0.5 and delta 0.5 give ratios 0.25 and 0.5; an ease
                // of r squared gives 0.0625 and 0.25, a slope of 0.75.
                float speedScale = easedDelta / ratioDelta;
                float step = _movingSpeed * deltaTime * speedScale;
                Vector3 currentPosition = CurrentPosition;
                currentPosition += _targetDir * step;
                nextFramePos = currentPosition;
                _movingLocalTime += Time.deltaTime;
            } else {
                // Once the ratio reaches 1, movement stops and the frame lands exactly on the
                // target position.
                StopMoving();
                nextFramePos = _targetPos;
            }
            return true;
        }
        private void _UpdateFrameCoords() {
            _curFramePos = CurrentPosition;
            _prevFramePos = _curFramePos;
            HexCoord2 newCoord = new HexCoord2(_curFramePos);
            if (!_curFrameCoord.Equals(newCoord)) {
                _prevFrameCoord = _curFrameCoord;
                _curFrameCoord = newCoord;
            }
        }
        /// <summary>
        /// Recomputed from the live position on each call, unlike CurrentFrameCoord, which changes
        /// only after mover updates.
        /// </summary>
        public HexCoord2 GetCurrentCoord() {
            return new HexCoord2(CurrentPosition);
        }
        public HexCoord2 EstimateCoord() {
            if (!_isMoving) {
                return _curFrameCoord;
            }
            Vector3 currentPosition = CurrentPosition;
            HexCoord2 result = new HexCoord2(currentPosition);
            Vector3 cellPosition = result.ExtractPosition3();
            Vector3 toCell = cellPosition - currentPosition;
            // Within 0.1 units of the center of the cell under it, the mover counts as being in
            // its current frame cell.
            if (toCell.sqrMagnitude < 0.01f) {
                return _curFrameCoord;
            }
            Vector3 normalized = toCell.normalized;
            // Vector3.Angle yields 0 to 180 degrees, so this keeps the cell under the mover while
            // that cell's center is still ahead along the travel direction. Once the center is
            // behind, the neighbor of the previous cell in the travel direction is returned, or
            // the current frame cell if there is none.
            float angle = Vector3.Angle(_targetDir, normalized);
            if (angle > -90f && angle < 90f || angle > 270f) {
                return result;
            }
            DirectionType directionTypeForTargetDelta = HexHelper.GetDirectionTypeForTargetDelta(_targetDir);
            HexCoord2 outCoord;
            if (!HexHelper.TryGetAdjacencyCoordForDirectionType(_prevFrameCoord, directionTypeForTargetDelta, out outCoord)) {
                return _curFrameCoord;
            }
            return outCoord;
        }
        public HexCoord2 CurrentFrameCoord {
            get {
                return _curFrameCoord;
            }
        }
        public HexCoord2 TargetCoord {
            get {
                return _targetCoord;
            }
        }
        protected override void _SetCurrentPosition(Vector3 pos) {
            CachedTransform.localPosition = pos;
        }
    }
}
