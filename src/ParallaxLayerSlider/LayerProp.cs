/*
 * Caches a sprite object's starting local scale, position and bottom edge in Awake. LayerChunk
 * then uses these to rescale the object about that bottom edge, shift it vertically and rotate it
 * around Z, and the last value of each is kept for readback. The setters use the transform cached
 * in Awake, so they must run after Awake.
 */
using UnityEngine;

namespace Telreto.ParallaxLayerSlider
{
    public class LayerProp : MonoBehaviour
    {
        private Transform _cachedTransform;

        private float _bottomPosDeltaY;
        private float _centerPosY;
        private float _angle;

        private Vector3 _orgScale = Vector3.one;
        private Vector3 _orgSize = Vector3.zero;
        private Vector3 _orgCenterPos = Vector3.zero;
        private Vector3 _orgBottomPos = Vector3.zero;
        private float _bottomUpScale = 1f;

        public void Awake()
        {
            _cachedTransform = transform;
            _orgScale = _cachedTransform.localScale;
            _orgCenterPos = _cachedTransform.localPosition;
            var spriteRenderer = gameObject.GetComponent<SpriteRenderer>();
            if (spriteRenderer != null)
            {
                // These are the sprite's bounds before any transform scale. Without a
                // SpriteRenderer, size and bottom stay zero, so SetBottomUpScale places the object
                // at local y 0.
                _orgSize = spriteRenderer.sprite.bounds.size;
                _orgBottomPos = _cachedTransform.localPosition;
                // Treats the local position as the sprite's vertical center.
                _orgBottomPos.y -= _orgSize.y * 0.5f;
            }
            _centerPosY = _cachedTransform.localPosition.y;
        }

        public void SetBottomUpScale(float scale)
        {
            _bottomUpScale = scale;
            var newSize = _orgSize * scale;
            var newPos = _orgCenterPos;
            // Example: a center y of 5 and a height of 4 put the bottom at 3. A scale of 2 gives a
            // height of 8, so y becomes 3 + 4 = 7.
            newPos.y = _orgBottomPos.y + newSize.y * 0.5f;
            _cachedTransform.localPosition = newPos;
            _cachedTransform.localScale = _orgScale * scale;

            // Stores the new center as the base for SetBottomPositionDeltaY.
            _centerPosY = newPos.y;
        }

        public void SetBottomPositionDeltaY(float delta)
        {
            _bottomPosDeltaY = delta;
            var newPos = _cachedTransform.localPosition;
            // Measured from the stored center rather than the current position, so repeated calls
            // replace each other instead of adding up.
            newPos.y = _centerPosY + delta;
            _cachedTransform.localPosition = newPos;
        }

        public void SetAngle(float angle)
        {
            _angle = angle;
            // Sets an absolute rotation in degrees around Z and replaces any earlier rotation.
            _cachedTransform.localRotation = Quaternion.AngleAxis(angle, Vector3.forward);
        }

        public float Angle
        {
            get { return _angle; }
        }

        public float BottomPositionDeltaY
        {
            get { return _bottomPosDeltaY; }
        }

        public float BottomUpScale
        {
            get { return _bottomUpScale; }
        }
    }
}
