/*
 * Scrolls parallax layers. It keeps a running pixel total, converts each pixel delta to world
 * units and moves every layer by its own ratio of it. On Start it gives all child renderers of the
 * layers consecutive sorting orders on one sorting layer, then hands itself to each layer's
 * InitLayer. In play mode, layers with a non-zero AutoMovement also drift on x every frame.
 * Callers store bounds and canvas sizes through setters.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Telreto.ParallaxLayerSlider
{
    [ExecuteInEditMode]
    public class LayerSlider : MonoBehaviour
    {
        [SerializeField]
        private string _sortingLayerName;
        [SerializeField]
        private Vector2 _scrolledPixel;
        [SerializeField]
        private Bounds _bounds;
        [SerializeField]
        private Vector2 _canvasSize;       // 캔버스비에 따른 [확대 되는 원본 크기], 뷰포트와 같은 비율을 유지하고 커짐.
        [SerializeField]
        private Vector2 _subCanvasSize;    // 캔버스비에 따른 [추가적으로 보이는 영역 크기], 뷰포트와 별도의 비율을 유지함.
        [SerializeField]
        private List<LayerWithInfo> _layers = new List<LayerWithInfo>();

        public List<LayerWithInfo> Layers
        {
            get { return _layers; }
        }

        public string SortingLayerName
        {
            get { return _sortingLayerName; }
        }

        public Vector2 ScrolledPixel
        {
            get { return _scrolledPixel; }
        }

        public Bounds Bounds
        {
            get { return _bounds; }
        }

        public Bounds GlobalBounds
        {
            get
            {
                var localScale = transform.lossyScale;
                var globalSize = Vector3.Scale(_bounds.size, localScale);
                // The size is scaled per axis by lossyScale, and the center is shifted by the
                // transform position.
                var globalCenterPos = _bounds.center + transform.position;
                return new Bounds(globalCenterPos, globalSize);
            }
        }

        public Vector2 CanvasSize
        {
            get { return _canvasSize; }
        }

        public Vector2 SubCanvasSize
        {
            get { return _subCanvasSize; }
        }

        public void ScrollTo(Vector2 displacementPixel)
        {
            // Layers only move by deltas, so an absolute target becomes a delta from the tracked
            // total. Example: a total of (300,0) and a target of (500,0) call ScrollBy((200,0)).
            var deltaPixel = displacementPixel - _scrolledPixel;
            ScrollBy(deltaPixel);
        }

        public void ScrollBy(Vector2 deltaPixel)
        {
            // 픽셀 이동량.
            _scrolledPixel += deltaPixel;

            // Example: a delta of (200,0) divided by 100 is 2 world units. With a ratio of 0.5 the
            // layer moves 1 unit in local space, added to wherever it currently is.
            var worldDelta = deltaPixel / LayerConfig.PixelToWorldRatio;

            foreach (var layerInfo in _layers)
            {
                // A null Layer entry is not skipped here, unlike in _RefreshZOrder.
                var layer = layerInfo.Layer;
                var layerDisplacementRatio = layerInfo.MovementRatio;
                var originPos = layer.transform.localPosition;
                // 이동량에 비율을 곱합니다.
                var deltaForLayer = (Vector3)(worldDelta * layerDisplacementRatio);
                // 최종 이동량을 계산합니다.
                var displacement = originPos + deltaForLayer;
                layer.transform.localPosition = displacement;
            }
        }

        public void SetSortingLayer(string name)
        {
            _sortingLayerName = name;
        }

        public void SetCanvasSize(Vector2 defCanvasSize, Vector2 maxCanvasSize)
        {
            _canvasSize = defCanvasSize;
            _subCanvasSize = maxCanvasSize;
        }

        public void SetBounds(Bounds bounds)
        {
            _bounds = bounds;
        }

        private void Start()
        {
            // Sorting orders are assigned before the layers are initialized.
            _RefreshZOrder();
            _InitLayers();
        }

        private void Update()
        {
            if (Application.isPlaying)
                _UpdateAutoMovement();
        }

        // 자동으로 움직이는 레이아웃 업데이트.
        private void _UpdateAutoMovement()
        {
            // AutoMovement is in world units per second along x, so the drift does not depend on
            // frame rate. It moves the world position and is not added to _scrolledPixel.
            var deltaRatio = Time.deltaTime;
            foreach (var layerInfo in _layers)
            {
                if (layerInfo.AutoMovement != 0f)
                {
                    var layer = layerInfo.Layer;
                    var originPos = layer.transform.position;
                    var deltaForLayer = new Vector3(layerInfo.AutoMovement * deltaRatio, 0, 0);
                    var displacement = originPos + deltaForLayer;
                    layer.transform.position = displacement;
                }
            }
        }

        private void _InitLayers()
        {
            foreach (var layerInfo in _layers)
            {
                layerInfo.Layer.InitLayer(this);
            }
        }

        private void _RefreshZOrder()
        {
            var layers = new List<LayerWithInfo>(_layers);
            var zOrder = 0;
            foreach (var layerInfo in layers)
            {
                var layer = layerInfo.Layer;
                if (layer == null)
                    continue;

                var rendererList = layer.GetComponentsInChildren<Renderer>();
                // Sorting by existing order keeps each layer's internal draw order. Earlier list
                // entries get lower numbers and draw behind later ones. Example: layer A's
                // renderers with orders 5 and 1 become 1 and 0, and layer B's single renderer
                // becomes 2. Equal orders may end up in either sequence.
                System.Array.Sort(rendererList, (item1, item2) => item1.sortingOrder.CompareTo(item2.sortingOrder));
                foreach (var renderer in rendererList)
                {
                    renderer.sortingLayerName = SortingLayerName;
                    renderer.sortingOrder = zOrder;
                    ++zOrder;
                }
            }
        }

        private void _UpdateOnEditorMode()
        {
            _RefreshZOrder();
        }
    }
}
