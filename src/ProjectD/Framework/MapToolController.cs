/*
 * Drives a camera for map preview. At Start it finds a child camera and hooks it to any
 * LayerSlider (through a new CameraSync object), LandscapeSlider and GroundSlider among the
 * children. After that, each frame it pans the camera by arrow keys or by touches held near the
 * screen edges. Without a child camera nothing is hooked up and Update does nothing.
 */
using UnityEngine;
using Telreto.ParallaxLayerSlider;

namespace Telreto.ProjectD.Framework{
	public class MapToolController : MonoBehaviour{
        Transform _cameraTransform;

        /// <summary>
        /// Pan speed in world units per second; it is multiplied by Time.deltaTime, so motion does
        /// not depend on frame rate.
        /// </summary>
        [SerializeField] float _cameraSpeed = 3.0f;

        public void Start()
        {
            var camera = GetComponentInChildren<Camera>();
            if (camera == null)
                return;

            var layerSlider = GetComponentInChildren<LayerSlider>();
            if (layerSlider != null)
            {
                // The sync object is created at scene root and carries the slider and camera
                // references.
                var objCamSync = new GameObject();
                objCamSync.name = "__CameraSync__";
                var camSync = objCamSync.AddComponent<CameraSync>();
                camSync.LayerSlider = layerSlider;
                camSync.TargetCamera = camera;
            }

            var landscapeSlider = GetComponentInChildren<LandscapeSlider>();
            if (landscapeSlider != null)
            {
                landscapeSlider.BindCamera(camera);
            }

            var groundSlider = GetComponentInChildren<GroundSlider>();
            if (groundSlider != null)
            {
                groundSlider.BindCamera(camera);
            }

            _cameraTransform = camera.transform;
        }

        public void Update()
        {
            _UpdateCameraPosition();
        }

        private void _UpdateCameraPosition()
        {
            if (_cameraTransform == null)
                return;

            // Opposite keys cancel each other; two adjacent keys give diagonal movement.
            var moveDelta = new Vector3(0f, 0f);
            if (Input.GetKey(KeyCode.RightArrow) == true)
            {
                moveDelta.x += _cameraSpeed * Time.deltaTime;
            }
            if (Input.GetKey(KeyCode.LeftArrow) == true)
            {
                moveDelta.x -= _cameraSpeed * Time.deltaTime;
            }
            if (Input.GetKey(KeyCode.UpArrow) == true)
            {
                moveDelta.y += _cameraSpeed * Time.deltaTime;
            }
            if (Input.GetKey(KeyCode.DownArrow) == true)
            {
                moveDelta.y -= _cameraSpeed * Time.deltaTime;
            }

            // Each touch adds its own step, so two fingers in the same zone pan twice as fast;
            // only held or moving touches count.
            foreach (Touch touch in Input.touches)
            {
                if (touch.phase == TouchPhase.Stationary || touch.phase == TouchPhase.Moved)
                {
                    // The outer quarters act as pan zones: on a 1080-wide screen, x below 270 pans
                    // left and x above 810 pans right. The middle half adds nothing horizontally,
                    // and corners pan diagonally.
                    if (touch.position.x < Screen.width / 4f)
                    {
                        moveDelta.x -= _cameraSpeed * Time.deltaTime;
                    }
                    else if (touch.position.x > Screen.width * 3.0f / 4f)
                    {
                        moveDelta.x += _cameraSpeed * Time.deltaTime;
                    }

                    if (touch.position.y < Screen.height / 4f)
                    {
                        moveDelta.y -= _cameraSpeed * Time.deltaTime;
                    }
                    else if (touch.position.y > Screen.height * 3.0f / 4f)
                    {
                        moveDelta.y += _cameraSpeed * Time.deltaTime;
                    }
                }
            }

            var position = _cameraTransform.position;
            position += moveDelta;
            _cameraTransform.position = position;
        }
    }
}
