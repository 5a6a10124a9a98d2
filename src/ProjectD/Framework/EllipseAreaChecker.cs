/*
 * Tests whether points lie inside an axis-aligned ellipse sized in hex units, and gives points on
 * its rim relative to its center. The constructor derives both radii from the hex unit and may
 * shift the center sideways toward the lean direction; ChangePosition later replaces that center
 * outright.
 */
using UnityEngine;
namespace Telreto.ProjectD.Framework {
    public class EllipseAreaChecker {
        private Vector3 _orgPos;
        private float _rx;
        private float _ry;
        private float _size;
        public EllipseAreaChecker(float areaSize, float orgX, float orgY, Vector3 leanDir) {
            float unitX = DynamicSingleton<HexConfig>.Instance.Unit.x;
            float unitY = DynamicSingleton<HexConfig>.Instance.Unit.y;
            _size = areaSize;
            _orgPos = new Vector3(orgX, orgY, 0f);
            _rx = _size * 0.5f * unitX;
            _ry = _size * 0.5f * unitY;
            // Only sizes above 2 lean: size 3 with unit x 1 shifts the center by 0.5, while size 1
            // gives -0.5, which is clamped to 0. Only the sign of leanDir.x is used.
            float leanOffset = (_size - 2f) * 0.5f * unitX;
            leanOffset = leanOffset < 0f ? 0f : leanOffset;
            leanDir.Normalize();
            if (leanDir.x > 0f) {
                _orgPos.x += leanOffset;
            } else if (leanDir.x < 0f) {
                _orgPos.x -= leanOffset;
            }
        }
        public Vector3 OrgPosition {
            get {
                return _orgPos;
            }
        }
        public void ChangePosition(Vector3 pos) {
            _orgPos = pos;
        }
        public bool CheckWorldPositionInArea(Vector3 targetPos) {
            float distance = Mathf.Pow(targetPos.x - _orgPos.x, 2f) / Mathf.Pow(_rx, 2f) + Mathf.Pow(targetPos.y - _orgPos.y, 2f) / Mathf.Pow(_ry, 2f);
            // A normalized distance up to 1.1 still counts as inside, so points slightly past the
            // rim pass.
            return distance <= 1.1f;
        }
        public Vector3 GetLocalPositionOnEllipse(float angle) {
            // Sine drives x and cosine drives y, so angle 0 gives (0, ry), the top of the ellipse,
            // and growing angles turn toward +x.
            float x = Mathf.Sin(0.017453292f * angle) * _rx;
            float y = Mathf.Cos(0.017453292f * angle) * _ry;
            return new Vector3(x, y, 0f);
        }
    }
}
