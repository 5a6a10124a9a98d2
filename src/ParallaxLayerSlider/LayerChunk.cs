/*
 * Holds one chunk's size and center in local units and converts them to world space with the
 * transform's lossyScale and position. Randomize draws a horizontal extension that widens the Cur
 * size and moves the Cur center by half of it, so the chunk grows from a fixed left edge.
 * Randomize also re-rolls scale, vertical offset and angle for the child LayerProp components
 * cached in Awake.
 */
using UnityEngine;

namespace Telreto.ParallaxLayerSlider
{
    // 레이아웃 설정에 쓰이는 청크.
    [ExecuteInEditMode]
    public class LayerChunk : MonoBehaviour
    {
        public Vector2 ChunkSize;
        public Vector2 CenterPosition;

        // 랜덤으로 변동되는 청크 크기.
        public float RandomSizeValue;
        /// <summary>
        /// Last value drawn by Randomize in the range 0 to RandomSizeValue. The full value is added
        /// to the width and half of it to the center x.
        /// </summary>
        public float CurRandomSizeValue;
        public float MinPropBottomPosY;
        public float MaxPropBottomPosY;
        public float MinPropBottomUpScale = 1f;
        public float MaxPropBottomUpScale = 1f;
        public float MinPropAngle;
        public float MaxPropAngle;

        private LayerProp[] _layerProps;

        // 청크 길이, 랜덤 크기변화 적용됨.
        public Vector2 CurChunkSize
        {
            get
            {
                var curSize = ChunkSize;
                curSize.x += CurRandomSizeValue;
                return curSize;
            }
        }

        public Vector2 CurCenterPosition
        {
            get
            {
                var curCenterPos = CenterPosition;
                // Example: ChunkSize.x is 10, CenterPosition.x is 0 and CurRandomSizeValue is 4.
                // The width becomes 14 and the center 2, so the left edge stays at -5 and the
                // right edge moves from 5 to 9.
                curCenterPos.x += CurRandomSizeValue / 2;
                return curCenterPos;
            }
        }

        public Vector2 GlobalChunkSize
        {
            get { return _GlobalSize(ChunkSize); }
            set
            {
                // Divides per axis by lossyScale, the inverse of _GlobalSize. A zero scale on an
                // axis gives an infinite or NaN size.
                var localScale = transform.lossyScale;
                var newSize = value;
                newSize.x /= localScale.x;
                newSize.y /= localScale.y;
                ChunkSize = newSize;
            }
        }

        public Vector2 GlobalCurChunkSize
        {
            get { return _GlobalSize(CurChunkSize); }
        }

        public Vector2 GlobalCenterPosition
        {
            get { return _GlobalPosition(CenterPosition); }
            set
            {
                var global2LocalScale = value;
                // 각 축의 원점으로 위치 보정.
                global2LocalScale -= (Vector2) transform.position;
                var localScale = transform.lossyScale;
                global2LocalScale.x /= localScale.x;
                global2LocalScale.y /= localScale.y;
                CenterPosition = global2LocalScale;
            }
        }

        public Vector2 GlobalCurCenterPosition
        {
            get { return _GlobalPosition(CurCenterPosition); }
        }

        public void Awake()
        {
            // Cached once, so only props that are active under the chunk at Awake are randomized.
            // Before Awake, Randomize rolls only the size.
            _layerProps = GetComponentsInChildren<LayerProp>();
        }

        public void Randomize()
        {
            // The float overload applies, so both ends of the range are possible.
            CurRandomSizeValue = UnityEngine.Random.Range(0, RandomSizeValue);
            if (_layerProps == null)
            {
                return;
            }
            // Each block runs only when its bounds differ from the neutral pair. Each prop gets
            // its own independent draw.
            if (MinPropBottomUpScale != 1f ||
                MaxPropBottomUpScale != 1f)
            {
                var len = _layerProps.Length;
                for (var i = 0; i < len; i++)
                {
                    var prop = _layerProps[i];
                    // Scaling runs before the vertical offset because SetBottomUpScale resets the
                    // prop's stored center Y, which SetBottomPositionDeltaY then offsets from.
                    var randomScale = UnityEngine.Random.Range(MinPropBottomUpScale, MaxPropBottomUpScale);
                    prop.SetBottomUpScale(randomScale);
                }
            }
            if (MinPropBottomPosY != 1f ||
                MaxPropBottomPosY != 1f)
            {
                var len = _layerProps.Length;
                for (var i = 0; i < len; i++)
                {
                    var prop = _layerProps[i];
                    var randomPosition = UnityEngine.Random.Range(MinPropBottomPosY, MaxPropBottomPosY);
                    prop.SetBottomPositionDeltaY(randomPosition);
                }
            }
            if (MinPropAngle != 0f ||
                MaxPropAngle != 0f)
            {
                var len = _layerProps.Length;
                for (var i = 0; i < len; i++)
                {
                    var prop = _layerProps[i];
                    var randomAngle = UnityEngine.Random.Range(MinPropAngle, MaxPropAngle);
                    prop.SetAngle(randomAngle);
                }
            }
        }

        private Vector2 _GlobalPosition(Vector2 pos)
        {
            var localScale = transform.lossyScale;
            // Scale multiplies per axis with z at 0. Example: pos (2,1), lossyScale (3,3) and
            // position (10,0) give (16,3).
            var local2GlobalScale = Vector3.Scale(pos, localScale);
            // 계산을 마치면 좌표가 현 위치에서 시작하지 않으므로 global 좌표계에서 시작하게 보정해줍니다.
            // position을 더해주지 않으면 해당 시작지점으로부터 아래 Global 좌표 변환 스케일이 적용됩니다.
            local2GlobalScale += transform.position;
            return local2GlobalScale;
        }

        private Vector2 _GlobalSize(Vector2 size)
        {
            var localScale = transform.lossyScale;
            // A size is an extent, so no position is added.
            var local2GlobalScale = Vector3.Scale(localScale, size);
            return local2GlobalScale;
        }
    }
}
