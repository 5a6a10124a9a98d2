/*
 * Drives every GroundLayer each frame from one render window that follows a bound camera. Update
 * shifts the window by how far the camera's local position moved since the last frame, then passes
 * the window and buffer to each layer in list order. Without a bound camera the window stays where
 * it was set.
 */
using System.Collections.Generic;
using UnityEngine;
using Telreto.ProjectD.Framework.Types;
namespace Telreto.ProjectD.Framework {
    public class GroundSlider : MonoBehaviour {
        [SerializeField]
        private Bounds _renderBounds = default(Bounds);
        [SerializeField]
        private float _renderBufferRange = 2f;
        [SerializeField]
        private List<GroundLayer> _layers = new List<GroundLayer>();
        private Transform _cameraTransform;
        private Transform _cachedTransform;
        private Vector3 _oldCameraPos = Vector3.zero;
        public void Awake() {
            _cachedTransform = base.transform;
        }
        public void BindCamera(Camera camera) {
            // Uses the camera's own position as the baseline, so the window doesn't jump on the
            // first frame.
            BindCamera(camera, camera.transform.localPosition);
        }
        /// <summary>
        /// Adds the camera's current x to each layer's seed position, so the layers must have run
        /// Awake first, since Awake resets that seed. initPos is the baseline for the first delta:
        /// a camera at x 5 bound with initPos x 0 shifts the window by 5 on the next Update.
        /// </summary>
        public void BindCamera(Camera camera, Vector3 initPos) {
            _cameraTransform = camera.transform;
            _oldCameraPos = initPos;
            foreach (GroundLayer layer in _layers) {
                layer.SetDeltaSeedPosition(camera.transform.localPosition.x);
            }
        }
        public void SetRenderBounds(Bounds renderBounds, float bufferRange) {
            _renderBounds = renderBounds;
            _renderBufferRange = bufferRange;
        }
        public void AddLayer(GroundLayer newLayer) {
            _layers.Add(newLayer);
        }
        public void Update() {
            _UpdateRenderBounds();
            _UpdateLayers(_renderBounds, _renderBufferRange);
        }
        private void _UpdateLayers(Bounds renderBounds, float bufferRange) {
            for (int i = 0; i < _layers.Count; i++) {
                _layers[i].UpdateChunks(renderBounds, bufferRange);
            }
        }
        private void _UpdateRenderBounds() {
            if (_cameraTransform == null) {
                return;
            }
            Vector3 cameraPos = _cameraTransform.localPosition;
            Vector3 delta = cameraPos - _oldCameraPos;
            _oldCameraPos = cameraPos;
            _renderBounds.center += delta;
        }
        public Transform CachedTransform {
            get {
                return _cachedTransform;
            }
        }
        public Bounds RenderBounds {
            get {
                return _renderBounds;
            }
        }
        public float BufferSize {
            get {
                return _renderBufferRange;
            }
        }
        public List<GroundLayer> Layers {
            get {
                return _layers;
            }
        }
    }
}
