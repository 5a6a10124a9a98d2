/*
 * Shows an edge-of-screen warning for an enemy approaching from the right, built to be reused.
 * TryPrepare picks the cameras, BindEnemyController assigns an enemy and activates the object, and
 * Release frees it, which Allocated reports. Each frame the enemy's viewport x from the world
 * camera sets the state. Beyond 2 the group is hidden; at 2 or less it shows pinned to the right
 * edge and plays its appear tween once. Below 1.5 it grows toward full scale, and below 1 the
 * group tween plays and its finish releases the indicator. A dead enemy releases it at once.
 */
using UnityEngine;
using System.Collections.Generic;
using Telreto.ProjectD.Framework.Controllers;

namespace Telreto.ProjectD.Content.Controllers {
    public class OutScreenIndicatorController : WindowController {
        private EnemyController _targetEnemyController;

        private Telreto.UI.MRTweener _appearTweener;

        private UIWidget _indicatorGroup = null;
        private Telreto.UI.MRTweener _indicatorGroupTweener = null;

        private EasingType _easingType = EasingType.QuintEaseIn;

        private bool _appeared = false;
        private bool _prepareRelease = false;

        private const float UI_APPEAR_START_POS = 2.0f;
        private const float UI_GROWING_START_POS = 1.5f;
        private const float UI_HIDE_START_POS = 1.0f;

        private const float UI_START_SCALE = 0.7f;
        private const float UI_END_SCALE = 1.0f;

        /// <summary>
        /// This cache is shared by all indicators and keyed by icon path, so each sprite loads once
        /// after a successful load. Failed loads are not cached and are retried on the next bind.
        /// </summary>
        private static Dictionary<string, Sprite> _cachedEnemyIDSpriteDict = new Dictionary<string, Sprite>();

        private float _indicatorHeightOffset;

        private Camera _cachedWorldCamera = null;
        private Camera _cachedRenderCamera = null;

        public bool Allocated {
            get {
                return _targetEnemyController != null;
            }
        }

        /// <summary>
        /// Uses the last camera in Camera.allCameras whose culling mask includes this object's
        /// layer, scanning only while none is cached.
        /// </summary>
        private Camera _renderCamera {
            get {
                if(_cachedRenderCamera == null) {
                    var allCameras = UnityEngine.Camera.allCameras;
                    for (int i = 0; i < allCameras.Length; i++) {
                        var thatCamera = allCameras[i];
                        var layerMask = 1 << this.transform.gameObject.layer;
                        if ((thatCamera.cullingMask & layerMask) != 0) {
                            _cachedRenderCamera = thatCamera;
                        }
                    }
                }
                return _cachedRenderCamera;
            }
        }

        /// <summary>
        /// This must succeed before an enemy is bound, because Update projects through the world
        /// camera stored here. It returns false when no camera renders this layer or worldCamera is
        /// null.
        /// </summary>
        public bool TryPrepare(Camera worldCamera, float indicatorHeightOffset) {
            _indicatorHeightOffset = indicatorHeightOffset;
            _cachedWorldCamera = worldCamera;
            var allCameras = UnityEngine.Camera.allCameras;
            for (int i = 0; i < allCameras.Length; i++) {
                var thatCamera = allCameras[i];
                var layerMask = 1 << this.transform.gameObject.layer;
                if ((thatCamera.cullingMask & layerMask) != 0) {
                    _cachedRenderCamera = thatCamera;
                }
            }

            if(_cachedRenderCamera == null || _cachedWorldCamera == null) {
                return false;
            }
            return true;
        }

        private void _ChangeEnableGroup(bool show) {
            if(_indicatorGroup == null) {
                // The group is looked up once, and only then is Release attached to its tweener's
                // finish, so the handler is added a single time per instance. A failed lookup is
                // retried on the next call.
                if(this.TryFindFirstUIView<UIWidget>("_IndicatorGroup", out _indicatorGroup)) {
                    _indicatorGroup.gameObject.SetActive(show);
                    _indicatorGroupTweener = MRTweenerHelper.FindTweener(_indicatorGroup);
                    if (_indicatorGroupTweener != null) {
                        EventDelegate.Add(_indicatorGroupTweener.onFinished, delegate () {
                            this.Release();
                        });
                    }
                }
            } else {
                _indicatorGroup.gameObject.SetActive(show);
            }
        }

        public void Release() {
            _targetEnemyController = null;
            this.gameObject.SetActive(false);
        }

        public void BindEnemyController(EnemyController targetEnemyCtrl) {
            _targetEnemyController = targetEnemyCtrl;
            UI2DSprite iconSprite;
            if(this.TryFindFirstUIView<UI2DSprite>("_EnemyIcon", out iconSprite)) {
                Sprite cachedSprite = null;
                string key = targetEnemyCtrl.IconFilePath;
                if(_cachedEnemyIDSpriteDict.TryGetValue(targetEnemyCtrl.IconFilePath, out cachedSprite)) {
                    iconSprite.sprite2D = cachedSprite;
                } else {
                    if(BehaviourSingleton<ResourceManager>.Instance.TryLoadSprite(key, out cachedSprite)) {
                        _cachedEnemyIDSpriteDict.Add(key, cachedSprite);
                        iconSprite.sprite2D = cachedSprite;
                    }
                }
            }
            this.gameObject.SetActive(true);
            this._ChangeEnableGroup(false);
            _appeared = false;
            _prepareRelease = false;
            // This relies on the group found by the call above; the scale restarts at 0.7 for each
            // new enemy.
            _indicatorGroup.transform.localScale = Vector3.one * UI_START_SCALE;
        }

        // Update is called once per frame
        void Update() {
            // Once release is pending, the indicator is left as is until the group tween's finish
            // calls Release.
            if(_prepareRelease) {
                return;
            }
            if(_targetEnemyController == null) {
                return;
            }

            if(_targetEnemyController.IsAlive == false) {
                this.Release();
                return;
            }


            var viewportPos = _cachedWorldCamera.WorldToViewportPoint(_targetEnemyController.transform.position);
            if (viewportPos.x > UI_APPEAR_START_POS) {
                this._ChangeEnableGroup(false);
                return;
            }
            // The rest of the frame still runs, so the indicator is still placed and shown while
            // the release tween plays.
            if(viewportPos.x < UI_HIDE_START_POS) {
                _PrepareRelease(_indicatorGroup.transform.localScale);
            }
            this._ChangeEnableGroup(true);
            if (_appeared == false) {
                _AppearStart();
            }
            
            var outScreenPos = viewportPos;
            // Only the enemy's vertical viewport position is kept: x is fixed at the right edge,
            // and z at 0, which ViewportToWorldPoint reads as distance from the render camera.
            outScreenPos.x = UI_HIDE_START_POS;
            outScreenPos.z = 0.0f;
            Vector3 position = _renderCamera.ViewportToWorldPoint(outScreenPos);
            position.y += _indicatorHeightOffset;
            this.transform.position = position;

            // scailing
            if (viewportPos.x < UI_GROWING_START_POS) {
                // Progress runs from 0 at viewport x 1.5 to 1 at x 1.0. For example, x 1.25 gives
                // (1.5 - 1.25) / 0.5 = 0.5, which the easing function maps between scales 0.7 and
                // 1.0.
                var offset = (UI_GROWING_START_POS - viewportPos.x) / (UI_GROWING_START_POS - UI_HIDE_START_POS);
                var easingFunc = EasingHelper.GetEasingFunction(_easingType);
                var scaleVal = easingFunc(UI_START_SCALE, UI_END_SCALE, offset);
                var localScale = Vector3.one * scaleVal;
                _indicatorGroup.transform.localScale = localScale;
            }
        }

        private void _PrepareRelease(Vector3 lastScale) {
            _prepareRelease = true;
            // Without a group tweener nothing would call Release later, so it happens here at
            // once.
            if (_indicatorGroupTweener == null) {
                this.Release();
                return;
            }
            _indicatorGroupTweener.ResetToBeginning();
            _indicatorGroupTweener.PlayForward();
        }

        private void _AppearStart() {
            // This runs once per binding, because BindEnemyController clears _appeared.
            _appeared = true;
            if(_appearTweener == null) {
                _appearTweener = this.gameObject.GetComponent<Telreto.UI.MRTweener>();
            }
            _appearTweener.ResetToBeginning();
            _appearTweener.PlayForward();
        }

    }

}
