/*
 * Scales the bound camera's fieldOfView by 16:9 divided by the current pixel aspect. For example,
 * 60 degrees at 4:3 (aspect 1.333) becomes 60 * 1.778 / 1.333 = 80.
 */
using UnityEngine;

namespace Telreto.ProjectD.Framework
{
    public class DynamicHorizontalFOV : MonoBehaviour
    {
        private Camera _targetCamera;
        private float _cameraPixelAspect;
        private float _initFOV = 60;
        private float _defaultAspect = 16.0F / 9.0F;

        public void BindCamera(Camera camera)
        {
            _initFOV = camera.fieldOfView;
            _targetCamera = camera;
            _UpdateHorizontalFOV();
        }

        public void Update()
        {
            _UpdateHorizontalFOV();
        }

        private void _UpdateHorizontalFOV()
        {
            float aspect = (float)_targetCamera.pixelWidth / (float)_targetCamera.pixelHeight;

            // _cameraPixelAspect starts at 0, so the first call always applies. BindCamera must
            // run before Update, since only BindCamera sets _targetCamera.
            if (aspect != _cameraPixelAspect)
            {
                _cameraPixelAspect = aspect;
                _targetCamera.fieldOfView = _initFOV * (_defaultAspect / aspect);
            }
        }
    }
}
