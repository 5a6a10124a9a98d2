/*
 * Keeps a HUD transform over a source object that a different camera renders. Each LateUpdate it
 * projects the source to screen space with the camera that draws the source. It then maps that
 * point back to world space with the camera that draws the target, flattens z and adds Offset.
 * Each camera is found by layer on first use and cached; setting a transform clears its cached
 * camera.
 */
using UnityEngine;

namespace Telreto.Tools
{
    public class HUDBinder : MonoBehaviour
    {
        [SerializeField]
        protected Transform _srcTransform;

        [SerializeField]
        protected Transform _targetTransform;

        [SerializeField]
        public Vector2 Offset = Vector2.zero;

        private Camera _srcRenderCamera;
        private Camera _targetRenderCamera;

        protected Camera _SrcRenderCamera
        {
            get
            {
                // A null cache is retried on every access, so a matching camera enabled later is
                // still found.
                if (_srcRenderCamera == null)
                {
                    _srcRenderCamera = _GetRenderCamera(_srcTransform);
                }
                return _srcRenderCamera;
            }
        }
        protected Camera _TargetRenderCamera
        {
            get
            {
                if (_targetRenderCamera == null)
                {
                    _targetRenderCamera = _GetRenderCamera(_targetTransform);
                }
                return _targetRenderCamera;
            }
        }
        public virtual void SetSrcTransform(Transform srcTransform)
        {
            _srcTransform = srcTransform;
            _srcRenderCamera = null;
        }
        public virtual void SetTargetTransform(Transform targetTransform)
        {
            _targetTransform = targetTransform;
            _targetRenderCamera = null;
        }

        protected bool _IsReady
        {
            get
            {
                // All four must be present, or LateUpdate does nothing that frame.
                return _srcTransform != null && _targetTransform != null &&
                    _SrcRenderCamera != null && _TargetRenderCamera != null;
            }
        }

        public void LateUpdate()
        {
            if (_IsReady)
            {
                // LateUpdate runs after every Update, so the source's position for this frame is
                // already final.
                _SyncPosition();
            }
        }

        protected virtual void _SyncPosition()
        {
            Vector3 screenPos = _SrcRenderCamera.WorldToScreenPoint(_srcTransform.position);
            Vector3 worldPos = _TargetRenderCamera.ScreenToWorldPoint(screenPos);
            // ScreenToWorldPoint keeps the source's depth from its camera as the distance, and z
            // is then forced to 0.
            worldPos.z = 0;

            _targetTransform.position = worldPos + (Vector3)Offset;
        }

        private Camera _GetRenderCamera(Transform transform)
        {
            foreach (var camera in Camera.allCameras)
            {
                // Takes the first enabled camera whose culling mask includes the transform's
                // layer; for example, layer 5 gives mask 32. If none matches, it returns null,
                // which keeps _IsReady false.
                int layerMask = 1 << transform.gameObject.layer;

                if ((camera.cullingMask & layerMask) != 0)
                {
                    return camera;
                }
            }
            return null;
        }
    }
}
