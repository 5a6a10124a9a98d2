/*
 * Describes one repeatable ground piece for GroundLayer. Fit measures the union of its child
 * renderers, and a horizontal pad is added to that width; the pad is fixed, random between the min
 * and max, or set by the layer. The step and edge properties combine the fitted bounds, the pad
 * and the transform's local x, so GroundLayer can place copies edge to edge and test them against
 * render bounds. Awake must run first, because the edge properties read the cached transform.
 */
using UnityEngine;
namespace Telreto.ProjectD.Framework {
    [ExecuteInEditMode]
    public class GroundChunk : MonoBehaviour {
        [SerializeField]
        private Vector3 _fitCenter = Vector3.zero;
        [SerializeField]
        private Vector3 _fitSize = Vector3.zero;
        /// <summary>
        /// Hidden from the inspector; SetPadSizeRange writes both ends of the pad range.
        /// </summary>
        [SerializeField]
        [HideInInspector]
        private float _maxPadSizeX;
        [SerializeField]
        [HideInInspector]
        private float _minPadSizeX;
        /// <summary>
        /// Not serialized, so a new instance starts at 0 until Randomize or SetCurrentPadSizeX
        /// runs.
        /// </summary>
        private float _curPadSizeX;
        [SerializeField]
        private bool _usePredictedPosition = true;
        [SerializeField]
        private int _positionSeed;
        private Transform _cachedTransform;
        private void Awake() {
            _cachedTransform = base.transform;
        }
        public void SetFitBounds(Vector3 center, Vector3 size) {
            _fitCenter = center;
            _fitSize = size;
        }
        public void SetPadSizeRange(float minSize, float maxSize) {
            _minPadSizeX = minSize;
            _maxPadSizeX = maxSize;
        }
        /// <summary>
        /// Merges world-space renderer bounds and stores the center as an offset from the
        /// transform's world position; with no renderers, both center and size end up zero.
        /// </summary>
        public void Fit() {
            Bounds bounds = new Bounds(Vector3.zero, Vector3.zero);
            Renderer[] renderers = base.GetComponentsInChildren<Renderer>();
            bool isFirst = true;
            foreach (Renderer renderer in renderers) {
                Bounds rendererBounds = renderer.bounds;
                if (isFirst) {
                    isFirst = false;
                    bounds = rendererBounds;
                } else {
                    bounds.Encapsulate(rendererBounds);
                }
            }
            _fitCenter = isFirst ? Vector3.zero : bounds.center - base.transform.position;
            _fitSize = bounds.size;
        }
        public void Randomize() {
            _curPadSizeX = Random.Range(_minPadSizeX, _maxPadSizeX);
        }
        public void SetCurrentPadSizeX(float padSizeX) {
            _curPadSizeX = padSizeX;
        }
        public Vector3 FitCenter {
            get {
                return _fitCenter;
            }
        }
        public Vector3 FitSize {
            get {
                return _fitSize;
            }
        }
        public float MinPadSizeX {
            get {
                return _minPadSizeX;
            }
        }
        public float MaxPadSizeX {
            get {
                return _maxPadSizeX;
            }
        }
        public Vector3 CurrentStep {
            get {
                Vector3 step = _fitSize;
                step.x += _curPadSizeX;
                return step;
            }
        }
        /// <summary>
        /// MaxStep and MinStep bound how far apart neighboring chunks can be; GroundLayer uses
        /// MaxStep to jump across wide gaps.
        /// </summary>
        public Vector3 MaxStep {
            get {
                Vector3 step = _fitSize;
                step.x += _maxPadSizeX;
                return step;
            }
        }
        public Vector3 MinStep {
            get {
                Vector3 step = _fitSize;
                step.x += _minPadSizeX;
                return step;
            }
        }
        /// <summary>
        /// The pad sits on the left side only: local x 10, fit center x 1, size x 4 and pad 2 give
        /// left 7 and right 13, a span of 6, which equals CurrentStep.x.
        /// </summary>
        public float LocalLeft {
            get {
                float centerX = CachedTransform.localPosition.x + _fitCenter.x;
                float left = centerX - _fitSize.x / 2f - _curPadSizeX;
                return left;
            }
        }
        public float LocalRight {
            get {
                float centerX = CachedTransform.localPosition.x + _fitCenter.x;
                float right = centerX + _fitSize.x / 2f;
                return right;
            }
        }
        public int PositionSeed {
            get {
                return _positionSeed;
            }
            set {
                _positionSeed = value;
            }
        }
        public bool UsePredictedPosition {
            get {
                return _usePredictedPosition;
            }
            set {
                _usePredictedPosition = value;
            }
        }
        public Transform CachedTransform {
            get {
                return _cachedTransform;
            }
        }
    }
}
