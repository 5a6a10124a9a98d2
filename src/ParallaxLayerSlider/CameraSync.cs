using UnityEngine;

namespace Telreto.ParallaxLayerSlider
{
    /// <summary>
    /// Keeps a LayerSlider with a camera: each frame the slider follows the camera's movement and
    /// scrolls back by it, so a layer of MovementRatio 0 stays in view and one of 1 stays put in
    /// the world.
    /// </summary>
    public class CameraSync : MonoBehaviour
    {
        private Camera _targetCamera;
        private Vector3 _prevCameraPosition;

        public LayerSlider LayerSlider
        {
            get; set;
        }

        public Camera TargetCamera
        {
            get { return _targetCamera; }
            set
            {
                _targetCamera = value;
                // Movement is measured from the moment the camera is set.
                _prevCameraPosition = value.transform.position;
            }
        }

        // Runs after the cameras have moved in Update.
        private void LateUpdate()
        {
            Vector3 cameraPos = _targetCamera.transform.position;
            Vector3 cameraDelta = cameraPos - _prevCameraPosition;
            _prevCameraPosition = cameraPos;

            LayerSlider.transform.position += cameraDelta;
            // Pixels, as ScrollBy takes them: a world unit is LayerConfig.PixelToWorldRatio pixels.
            LayerSlider.ScrollBy(-(Vector2)cameraDelta * LayerConfig.PixelToWorldRatio);
        }
    }
}
