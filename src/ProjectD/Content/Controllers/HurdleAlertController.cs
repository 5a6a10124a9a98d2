/*
 * Keeps this object's x position locked to a focused transform, at the horizontal offset measured
 * when focus was bound. It leaves y and z untouched, and with no focus it stays still.
 */
using UnityEngine;

namespace Telreto.ProjectD.Content.Controllers {
    public class HurdleAlertController : BaseBehaviour
    {
        private Camera _cachedWorldCamera = null;

        private Transform _focusedTransform = null;
        private float _offsetPosx;

        public void BindFocus(Transform focusTransform)
        {
            _focusedTransform = focusTransform;
            if(focusTransform != null)
            {
                // Binding null clears the focus but leaves the previous offset stored.
                _offsetPosx = this.transform.position.x - focusTransform.position.x;
            }
        }

        public void UnBindFocus()
        {
            _focusedTransform = null;
            _offsetPosx = 0;
        }

        // Update is called once per frame
        void Update()
        {
            if(_focusedTransform == null)
            {
                return;
            }
            var position = this.transform.position;
            position.x = _focusedTransform.transform.position.x + _offsetPosx;
            this.transform.position = position;
        }
    }
}
