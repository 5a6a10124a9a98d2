/*
 * An in-game camera that follows a bound target along the x axis only. Awake caches the transform
 * and the initial field of view, and start reports success at once. After BindTrackingTarget, each
 * LateUpdate copies the target's local x into the camera's local position and keeps y and z. A
 * coroutine sets up a vignette effect and ramps its blur from 0 to 1.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityStandardAssets.ImageEffects;


namespace Telreto.ProjectD.Content.Controllers
{
    /// <summary>
    /// 인게임 플레이에 사용하는 카메라 컨트롤러(에 커스텀)
    /// </summary>
    [RequireComponent(typeof(Camera))]
    public class RunCameraController : BaseBehaviour
    {
        #region fields

        Camera _mainCamera;
        float _initFov;

        Transform _trackingTransform;
        Transform _cachedCameraTransform;
        #endregion



        #region properties

        public Camera WorldCamera
        {
            get
            {
                // Lazy lookup lets the property work even before _OnAwake runs; RequireComponent
                // keeps a Camera on the object.
                if (_mainCamera == null)
                    _mainCamera = GetComponent<Camera>();

                return _mainCamera;
            }
        }
        #endregion // properties

        #region BaseBehaviour override

        protected override void _OnAwake()
        {
            _cachedCameraTransform = transform;
            _initFov = WorldCamera.fieldOfView;
        }

        protected override IEnumerator _OnStart(Action<StartState> onResult)
        {
            // Success is reported before the one-frame wait.
            onResult(StartState.SUCCEEDED);

            // 한 프레임 대기
            yield return null;
        }

        #endregion

        #region CUSTOM


        public void BindTrackingTarget( Transform targetTransform)
        {
            _trackingTransform = targetTransform;
        }

        private void LateUpdate()
        {
            // Passing null to BindTrackingTarget stops the following.
            if (_trackingTransform != null)
            {
                // Only local values are copied, so the result is in each transform's own parent
                // space.
                var newPos = _cachedCameraTransform.localPosition;
                newPos.x = _trackingTransform.localPosition.x;
                _cachedCameraTransform.localPosition = newPos;

            }
        }

        #endregion


        #region private methods

        IEnumerator _AsyncShowImageEffect()
        {
            // An existing effect component is reused, not duplicated.
            var imageEffect = this.GetOrAddComponent<VignetteAndChromaticAberration>();

            // Intensity and chromatic aberration are zeroed so that only blur changes during the
            // ramp.
            imageEffect.intensity = 0.0f;
            imageEffect.chromaticAberration = 0.0f;
            imageEffect.blurSpread = 3.0f;
            imageEffect.blur = 0.0f;
            imageEffect.vignetteShader = Shader.Find("Hidden/Vignetting");
            imageEffect.separableBlurShader = Shader.Find("Hidden/SeparableBlur");
            imageEffect.chromAberrationShader = Shader.Find("Hidden/ChromaticAberration");
            imageEffect.enabled = true;

            // The ramp starts after a one-second delay.
            yield return new WaitForSeconds(1.0f);
            float timeProgress = 0f;
            var easeFunc = EasingHelper.GetEasingFunction(EasingType.Linear);
            float duration = 1.5f;
            while (timeProgress < duration)
            {
                // Yielding before adding deltaTime means each step adds the time of the frame just
                // passed.
                yield return null;

                timeProgress += Time.deltaTime;
                // With linear easing, 0.75 s into the 1.5 s ramp gives 0.5, so blur is 0.5.
                float curVal = easeFunc(0f, 1f, timeProgress / duration);
                imageEffect.blur = curVal * 1.0f;
            }

            // Blur is set to exactly 1, since the last value in the loop depends on the final
            // frame's time.
            imageEffect.blur = 1.0f;
        }

        #endregion
    }
}
