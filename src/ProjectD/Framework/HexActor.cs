/*
 * Hex-grid behaviour that can own a separate proxy object with a BoxCollider2D one hex unit in
 * size, parented under a given physics-space transform. Once MakeCollider has run, position
 * updates are copied onto the proxy's local position; before that, the proxy calls do nothing.
 */
using UnityEngine;
namespace Telreto.ProjectD.Framework {
    public class HexActor : HexBehaviour {
        private Transform _proxyTransform;
        public override void SetCurrentPosition(Vector3 pos) {
            base.SetCurrentPosition(pos);
            if (_proxyTransform != null) {
                _proxyTransform.localPosition = pos;
            }
        }
        public virtual HexCoord2 EstimateCoord() {
            return HexCoord2.ZERO;
        }
        public void MakeCollider(Transform physicsSpaceTransform) {
            GameObject proxyObj = new GameObject(base.name);
            BoxCollider2D boxCollider2D = proxyObj.AddComponent<BoxCollider2D>();
            boxCollider2D.size = DynamicSingleton<HexConfig>.Instance.Unit;
            _proxyTransform = proxyObj.transform;
            // The proxy's position isn't set here; it follows on the next SetCurrentPosition.
            _proxyTransform.parent = physicsSpaceTransform;
        }
        public void SetColliderEnable(bool isEnable) {
            if (_proxyTransform != null) {
                _proxyTransform.gameObject.SetActive(isEnable);
            }
        }
        public Transform ProxyTransform {
            get {
                return _proxyTransform;
            }
        }
    }
}
