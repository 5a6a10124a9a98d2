/*
 * Drives the world camera to follow a point in stage space. Each LateUpdate refreshes a gyro
 * offset, then picks the target point for the current state (team center, a focused transform or a
 * tracked transform), then places the camera from that point. Moves between states run as a
 * coroutine that eases _curTargetPos and the highlight camera's field of view; the state stays
 * Changing until the move ends, so LateUpdate leaves the target alone meanwhile. The team, the
 * stage-space transform and the movable range must be bound before LateUpdate reads them. Blink,
 * shake and an end-of-battle blur run as separate coroutines, and a team-defeated event starts the
 * blur.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Framework.Views;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Interfaces;
using Telreto.ProjectD.Content.Events;
using UnityStandardAssets.ImageEffects;

namespace Telreto.ProjectD.Framework.Controllers {
    [RequireComponent(typeof(Camera))]
    public class WorldCameraController : BaseBehaviour {
        /// <summary>
        /// Chooses what LateUpdate follows; Changing has no case there, so while a move runs only
        /// _MoveCamera writes the target.
        /// </summary>
        private enum CameraTarget {
            TeamCenter, Focused, Changing, Tracking
        }

        public Vector3 offset;

        /// <summary>
        /// Largest gyro offset on each axis; a 90-degree turn within one frame adds the full amount
        /// before clamping.
        /// </summary>
        [SerializeField]
        private Vector2 _movement = new Vector2(2f, 1f);

        /// <summary>
        /// Running gyro offset, kept within plus or minus _movement on each axis and added to the
        /// camera after stage-space placement.
        /// </summary>
        [SerializeField]
        private Vector2 _gyroMovement = new Vector2(0f, 0f);

        /// <summary>
        /// Attitude from the previous frame; gyro input is the rotation since then, not an absolute
        /// angle.
        /// </summary>
        private Quaternion _prevGyroAttitude;

        private float _shakeAmount = 0.2f;
        /// <summary>
        /// Random shake offset for the current frame; zero whenever no shake is running.
        /// </summary>
        private Vector2 _shakeMovement = new Vector2(0f, 0f);
        /// <summary>
        /// Gyro plus shake offset added last frame, subtracted from the camera's y before this
        /// frame's offset is added, so offsets do not pile up.
        /// </summary>
        private Vector2 _appliedOffset = Vector2.zero;

        private CameraTarget _cameraTarget;

        /// <summary>
        /// Last computed team center, returned unchanged when there are no bound members; its z is
        /// never written and stays 0.
        /// </summary>
        private Vector3 _prevCenterPosition = Vector3.zero;
        /// <summary>
        /// Focused field of view as a share of the starting one, so a starting 60 becomes 57.
        /// </summary>
        private float _focusedFovRatio = 0.95f;
        private Transform _focusedTransform;
        private Transform _trackingTransform;

        /// <summary>
        /// Constant offset added to the clamped target before it is mapped through stage space.
        /// </summary>
        private Vector3 _initTargetDelta = Vector3.zero;
        private Vector3 _oldTargetPos = Vector3.zero;
        /// <summary>
        /// The point the camera follows, in stage-space local coordinates; clamping passes it
        /// through Vector2, so only x and y reach the camera.
        /// </summary>
        private Vector3 _curTargetPos = Vector3.zero;

        [SerializeField]
        private EasingType _targetEasingType = EasingType.SineEaseInOut;
        private float _focusingDuration = 0.1f;
        private float _targetChangingDuration = 1f;

        private Camera _mainCamera;
        private Camera _highlightCamera;
        private IEnumerator _blinkCoroutine;
        private IEnumerator _shakeCoroutine;
        private IEnumerator _cameraMoveCoroutine;

        private Transform    _cachedCameraTransform;
        private TeamModel    _cachedTeamModel;
        private List<Transform>  _cachedTeamMembers;

        /// <summary>
        /// Bounds of the team's positions, rewritten on each read of _TeamCenterPosition.
        /// </summary>
        private float _left   = 0f;
        private float _right  = 0f;
        private float _top    = 0f;
        private float _bottom = 0f;
        
        /// <summary>
        /// Mask restored after a blink, which sets the camera's mask to 0.
        /// </summary>
        private int _initCullingMask;
        private float _initFov;

        private Transform _worldSpaceTransform;
        private Transform _stageSpaceTransform;
        /// <summary>
        /// Allowed range for the target's y; used by every clamp, both per frame and during moves.
        /// </summary>
        private Rangef _targetMovableRange;

        /// <summary>
        /// Distance ahead of the camera's world x used by TriggerCheckPosition.
        /// </summary>
        [SerializeField]
        private float _triggerCheckRange = 8f;

        /// <summary>
        /// Fetches the Camera on first use, which RequireComponent guarantees exists.
        /// </summary>
        public Camera WorldCamera {
            get {
                if (_mainCamera == null) {
                    _mainCamera = GetComponent<Camera>();
                }
                return _mainCamera;
            }
        }

        protected override void _OnAwake() {
            _CacheComponents();
            _RegisterEvents();

            // Seeds the previous attitude so the first gyro delta is measured from wake-up instead
            // of from an identity rotation.
            _prevGyroAttitude = Input.gyro.attitude;
            _initFov = WorldCamera.fieldOfView;
        }

        protected override IEnumerator _OnStart(Action<StartState> onResult) {
            // The mask is captured in start, after awake, and is the value Blink restores.
            _initCullingMask = WorldCamera.cullingMask;
            
            onResult(StartState.SUCCEEDED);
            yield return null;
        }

        protected override void _OnDestroy() {
            _UnregisterEvents();
        }

        public void LateUpdate() {
            // The gyro offset is updated first so that _UpdateCameraPosition adds this frame's
            // offset.
            _UpdateGyro();

            switch (_cameraTarget) {
                case CameraTarget.TeamCenter:
                    _UpdateTargetPosition();
                    break;
                case CameraTarget.Focused:
                    _UpdateFocused();
                    break;
                case CameraTarget.Tracking:
                    _UpdateTracking();
                    break;
            }

            // Runs in every state, including Changing, so the camera always moves to the latest
            // _curTargetPos.
            _UpdateCameraPosition();
        }

        // =========================================================== //
        // Utility Methods
        // =========================================================== //
        private void _CacheComponents() {
            _cachedCameraTransform = transform;
        }

        public Vector3 TransformWorldToCameraSpace(Vector3 worldPos) {
            // Subtracts the camera position only; camera rotation is not applied.
            return worldPos - _cachedCameraTransform.position;
        }

        /// <summary>
        /// x is the midpoint of the leftmost and rightmost members and y is the lowest member's y;
        /// members at x -2 and 4 with y 1 and 3 give (1, 1). Each read stores the result in
        /// _prevCenterPosition and the bound fields.
        /// </summary>
        private Vector3 _TeamCenterPosition {
            get {
                if (_cachedTeamMembers == null || _cachedTeamMembers.Count == 0) {
                    return _prevCenterPosition;
                }

                _left = Single.MaxValue;
                _right = Single.MinValue;
                _top = 0f;
                _bottom = Single.MaxValue;

                foreach (var trns in _cachedTeamMembers) {
                    var x = trns.localPosition.x;
                    var y = trns.localPosition.y;

                    _left = x < _left ? x : _left;
                    _right = x > _right ? x : _right;
                    _top = y > _top ? y : _top;
                    _bottom = y < _bottom ? y : _bottom;
                }

                _prevCenterPosition.x = (_right + _left) / 2f;
                _prevCenterPosition.y = _bottom;

                return _prevCenterPosition;
            }
        }

        // =========================================================== //
        // Event Handlers
        // =========================================================== //
        private void _RegisterEvents() {
            ObjectEventManager.RegisterEvent<TeamDefeatedObjectEvent>(_OnTeamDefeated);
        }

        private void _UnregisterEvents() {
            ObjectEventManager.UnregisterEvent<TeamDefeatedObjectEvent>(_OnTeamDefeated);
        }

        /// <summary>
        /// A qualifying event starts a new blur coroutine even if an earlier one is still running.
        /// </summary>
        private void _OnTeamDefeated(TeamDefeatedObjectEvent teamDefeatedEvent) {
            //사용하지 않는 스킬을 리셋한다.
            ObjectEventManager.RaiseEvent(new ActionSkillCancelObjectEvent(String.Empty, String.Empty));

            if (teamDefeatedEvent.TeamModel.IsHumanTeam) {
                StartCoroutine(_AsyncShowImageEffect());
            }

            else if (teamDefeatedEvent.TeamModel.IsAllyTeamAllDefeated()) {
                StartCoroutine(_AsyncShowImageEffect());
            }
        }

        // =========================================================== //
        // Define Methods
        // =========================================================== //
        public void InitTargetPosition(Vector3 targetPos) {
            _curTargetPos = targetPos;
        }

        public void InitTargetDelta(Vector3 targetDelta) {
            _initTargetDelta = targetDelta;
        }

        public void InitTeamModel(TeamModel teamModel) {
            _cachedTeamModel = teamModel;
        }

        /// <summary>
        /// Rebuilds the member list from living actors that the character manager has a controller
        /// for; others are skipped, and a null team model leaves the old list in place.
        /// </summary>
        public void BindTargetTransform(CharacterManager charManager) {
            if (_cachedTeamModel == null) {
                return;
            }

            _cachedTeamMembers = new List<Transform>();
            
            foreach (var actorModel in _cachedTeamModel.GetMemberActorList()) {
                if (actorModel.IsAlive == false) {
                    continue;
                }
                
                CharacterController actorCtrl;
                if (charManager.TryGetCtrl(actorModel.ObjectID, out actorCtrl)) {
                    _cachedTeamMembers.Add(actorCtrl.transform);
                }
            }
        }

        public void TeamMemberChange(CharacterManager charManager) {
            if (_cachedTeamModel == null) {
                return;
            }

            // The old team's center is taken before rebinding, so the eased move starts from where
            // the former team stood.
            _curTargetPos = _TeamCenterPosition;
            BindTargetTransform(charManager);
            // The center is read again on each frame of the move, so the ease follows members that
            // keep walking.
            _StartMovingCamera(_targetEasingType,
                () => _TeamCenterPosition,
                _initFov,
                _targetChangingDuration,
                CameraTarget.TeamCenter);
        }

        public bool IsActorInCamera(ActorModel actorModel) {
            // Counts a point as visible when both viewport coordinates lie in the closed range 0
            // to 1, edges included.
            var viewportPos = WorldCamera.WorldToViewportPoint(actorModel.CurrentPosition);
            if (viewportPos.x < 0f) {
                return false;
            }
            if (viewportPos.x > 1f) {
                return false;
            }
            if (viewportPos.y < 0f) {
                return false;
            }
            if (viewportPos.y > 1f) {
                return false;
            }
            return true;
        }

        private Vector3 _ClampTargetPos(Vector2 pos) {
            // Only y is clamped; the Vector2 parameter drops any z, which returns as 0.
            pos.y = Mathf.Clamp(pos.y, _targetMovableRange.MinValue, _targetMovableRange.MaxValue);
            return pos;
        }

        /// <summary>
        /// A blink that is still running is stopped and its mask restored first, so the new blink
        /// captures nothing but the mask it will restore.
        /// </summary>
        public void Blink(float duration) {
            if (_blinkCoroutine != null) {
                StopCoroutine(_blinkCoroutine);
                WorldCamera.cullingMask = _initCullingMask;
            }
            _blinkCoroutine = Blinking(duration);
            StartCoroutine(_blinkCoroutine);
        }
        
        private IEnumerator Blinking(float duration) {
            var cameraComp = WorldCamera;
            cameraComp.backgroundColor = Color.white;
            // A mask of 0 draws no layers; the white background set above is not restored
            // afterwards.
            cameraComp.cullingMask = 0;
            
            yield return new WaitForSeconds(duration);
            cameraComp.cullingMask = _initCullingMask;
            
            _blinkCoroutine = null;
        }        

        public void Shake(float duration) {
            if (_shakeCoroutine != null) {
                StopCoroutine(_shakeCoroutine);
                _shakeMovement = Vector2.zero;
            }
            _shakeCoroutine = Shaking(duration);
            StartCoroutine(_shakeCoroutine);
        }
        
        /// <summary>
        /// Each frame for the duration, picks a new random offset within a circle of radius
        /// _shakeAmount, then clears it at the end.
        /// </summary>
        private IEnumerator Shaking(float duration) {
            var time = 0f;
            
            while (time < duration) {
                yield return null;
                time += Time.deltaTime;

                _shakeMovement = UnityEngine.Random.insideUnitCircle * _shakeAmount;
            }           
            
            _shakeMovement = Vector2.zero;
            _shakeCoroutine = null;
        }
        
        /// <summary>
        /// Takes effect at once, but a move coroutine still running sets its own end state when it
        /// finishes, replacing Tracking.
        /// </summary>
        public void Tracking(Transform targetTransform) {
            _cameraTarget = CameraTarget.Tracking;
            _trackingTransform = targetTransform;
        }

        /// <summary>
        /// Clears the transform. A camera still in the tracking state falls back to the team center.
        /// </summary>
        public void Untracking() {
            _trackingTransform = null;
            if (_cameraTarget == CameraTarget.Tracking) {
                _cameraTarget = CameraTarget.TeamCenter;
            }
        }

        /// <summary>
        /// Uses the default focusing time of 0.1 seconds.
        /// </summary>
        public void Focus(Transform transform) {
            Focus(transform, _focusingDuration);
        }

        /// <summary>
        /// Eases with QuadEaseOut toward the transform's current position, which is read each
        /// frame, and ends in the Focused state that follows it every frame.
        /// </summary>
        public void Focus(Transform transform, float duration) {
            _focusedTransform = transform;
            _StartMovingCamera(EasingType.QuadEaseOut,
                () => _focusedTransform.localPosition,
                _focusedFovRatio * _initFov,
                duration,
                CameraTarget.Focused);

        }

        /// <summary>
        /// Eases with QuadEaseIn back to the live team center and the starting field of view.
        /// </summary>
        public void Unfocus(float duration) {
            _StartMovingCamera(EasingType.QuadEaseIn,
                () => _TeamCenterPosition,
                _initFov,
                duration,
                CameraTarget.TeamCenter);
        }

        /// <summary>
        /// Stopping the previous move leaves _curTargetPos wherever it stopped, and the new move
        /// starts from that point.
        /// </summary>
        private void _StartMovingCamera(EasingType easingType, 
                                        Func<Vector2> positionFunc,
                                        float fov,
                                        float duration, 
                                        CameraTarget endState) {
            if (_cameraMoveCoroutine != null) {
                StopCoroutine(_cameraMoveCoroutine);
            }
            _cameraTarget = CameraTarget.Changing;
            _cameraMoveCoroutine = _MoveCamera(easingType, positionFunc, fov, duration, endState);
            StartCoroutine(_cameraMoveCoroutine);
        }

        private IEnumerator _MoveCamera(EasingType easingType, 
                                        Func<Vector2> positionFunc,
                                        float fov,                                        
                                        float duration, 
                                        CameraTarget endState) {
            var cameraComp = this.WorldCamera;
            // The start point and field of view are fixed when the move begins; only the
            // destination is reevaluated each frame.
            var initPos = _curTargetPos;
            var initFov = cameraComp.fieldOfView;
            var easingFunc = EasingHelper.GetEasingFunction(easingType);
            var timeDelta = 0f;

            while (timeDelta < duration) {
                yield return null;
                timeDelta += Time.deltaTime;               
                var targetPos = _ClampTargetPos(positionFunc());
                // Progress is capped at 1, so with a 1-second duration and a final frame arriving
                // at 1.02 seconds the ease still ends exactly on the target.
                var progress = Mathf.Min(timeDelta / duration, 1f);
                var x = easingFunc(initPos.x, targetPos.x, progress);
                var y = easingFunc(initPos.y, targetPos.y, progress);
                // The eased field of view starts from the world camera's value but is written only
                // to the highlight camera, and only if one is bound.
                var newFov = easingFunc(initFov, fov, progress);

                _curTargetPos = new Vector2(x, y);
                if (_highlightCamera != null) {
                    _highlightCamera.fieldOfView = newFov;
                }
            }

            // The end state is set only after the last eased frame, so LateUpdate keeps out of the
            // way until the move is complete.
            _cameraTarget = endState;
            _cameraMoveCoroutine = null;
        }

        /// <summary>
        /// Copies only x and y of the focused transform, leaving z of the target as it was.
        /// </summary>
        private void _UpdateFocused() {
            var pos = _focusedTransform.localPosition;
            _curTargetPos.x = pos.x;
            _curTargetPos.y = pos.y;
        }

        public void SetTargetMovableRange(Rangef targetMovableRange) {
            _targetMovableRange = targetMovableRange;
        }

        public void BindWorldSpaceTransform(Transform worldSpaceTransform) {
            _worldSpaceTransform = worldSpaceTransform;
        }

        public void BindStageSpaceTransform(Transform stageSpaceTransform) {
            _stageSpaceTransform = stageSpaceTransform;
        }

        public void BindHighlightCamera(Camera highlightCamera) {
            _highlightCamera = highlightCamera;
        }

        private void _UpdateTargetPosition() {
            _curTargetPos = _TeamCenterPosition;
        }

        private void _UpdateTracking() {
            _curTargetPos = _trackingTransform.localPosition;
        }

        /// <summary>
        /// Only y is clamped. The stage-space result then keeps the camera's own y (less last
        /// frame's offsets) and z, so the
        /// target drives x alone. Gyro and shake offsets are added after the transform, so they are
        /// world-space and never clamped.
        /// </summary>
        private void _UpdateCameraPosition() {
            var targetPos = _ClampTargetPos(_curTargetPos);
            var targetWorldPos = targetPos + _initTargetDelta;
            // The clamped point plus the constant delta is mapped from stage space to world space.
            var cameraPos = _stageSpaceTransform.localToWorldMatrix.MultiplyPoint(targetWorldPos);

            cameraPos.z = _cachedCameraTransform.position.z;
            // Removing last frame's offsets here keeps y from drifting as offsets are added each
            // frame.
            cameraPos.y = _cachedCameraTransform.position.y - _appliedOffset.y;

            _cachedCameraTransform.position = cameraPos
                                            + (Vector3) _gyroMovement
                                            + (Vector3) _shakeMovement;
            _appliedOffset = _gyroMovement + _shakeMovement;

            // 기존   worldspace = stagespace * cameraspace
            // 변경후 worldspace = stagespace
            if (StaticSingleton<AppConfig>.Instance.IsWorldSpaceFixed) {
                // Moves the world-space root opposite to the camera's local position, dropping z.
                var worldSpacePos = -_cachedCameraTransform.localPosition;
                worldSpacePos.z = 0f;

                _worldSpaceTransform.localPosition = worldSpacePos;
            }
        }

        // =========================================================== //
        // Gyro Control Methods
        // =========================================================== //
        private void _UpdateGyro() {
            // Rotation since last frame, as Euler angles in the range 0 to 360.
            var gyroAttitude = (Quaternion.Inverse(_prevGyroAttitude) * Input.gyro.attitude).eulerAngles;
            _prevGyroAttitude = Input.gyro.attitude;

            // Turning about the vertical axis pans the camera horizontally, and tilting about the
            // horizontal axis pans it vertically.
            var curX = gyroAttitude.y;
            var curY = gyroAttitude.x;

            // Wraps angles above 180 to negatives, so 350 degrees becomes -10 and small turns
            // either way keep their sign.
            if (curX > 180) {
                curX -= 360;
            }

            if (curY > 180) {
                curY -= 360;
            }

            // With _movement.x at 2, a 9-degree turn adds 0.2 and a -10-degree turn subtracts
            // about 0.22, and the total never leaves the range -2 to 2.
            _gyroMovement.x = Mathf.Clamp(_gyroMovement.x + curX / 90 * _movement.x, -_movement.x, _movement.x);
            _gyroMovement.y = Mathf.Clamp(_gyroMovement.y + curY / 90 * _movement.y, -_movement.y, _movement.y);
        }

        public float TriggerCheckPosition {
            // World x of the camera plus the check range; with the default range, a camera at x 10
            // gives 18.
            get { return transform.position.x + _triggerCheckRange; }
        }


        private IEnumerator _AsyncShowImageEffect() {
            var appCfg = StaticSingleton<AppConfig>.Instance;
            // Adds the effect component on the first defeat and reuses it later, resetting it to
            // no blur each time.
            var imageEffect = this.GetOrAddComponent<VignetteAndChromaticAberration>();
            
            imageEffect.intensity = 0f;
            imageEffect.chromaticAberration = 0f;
            imageEffect.blurSpread = appCfg.InGameEndBlurDistance;
            imageEffect.blur = 0f;
            imageEffect.vignetteShader = Shader.Find("Hidden/Vignetting");
            imageEffect.separableBlurShader = Shader.Find("Hidden/SeparableBlur");
            imageEffect.chromAberrationShader = Shader.Find("Hidden/ChromaticAberration");
            imageEffect.enabled = true;

            // The effect is enabled with zero blur during the delay, so nothing visible changes
            // until the ramp starts.
            yield return new WaitForSeconds(appCfg.InGameEndBlurStartDelay);

            var timeProgress = 0f;
            var easeFunc = EasingHelper.GetEasingFunction(appCfg.InGameEndBlurEaseType);
            var duration = appCfg.InGameEndBlurDuration;

            while (timeProgress < duration) {
                yield return null;
                timeProgress += Time.deltaTime;
                // Progress is not capped and can pass 1 on the last frame.
                var curVal = easeFunc(0f, 1f, timeProgress/ duration);
                imageEffect.blur = curVal * appCfg.InGameEndBlurCorner;
            }

            // Sets the exact end value after the loop; with a duration of 0 the loop is skipped
            // and blur jumps straight here.
            imageEffect.blur = appCfg.InGameEndBlurCorner;
        }
}
}
