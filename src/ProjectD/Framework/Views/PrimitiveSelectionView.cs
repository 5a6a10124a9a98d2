/*
 * Shows or hides a body object by toggling it active; _bodyTransform must be assigned before
 * either call.
 */
using Telreto.Util;
using UnityEngine;

namespace Telreto.ProjectD.Framework.Views
{
    public class PrimitiveSelectionView : BaseBehaviour
    {
        #region Virtual Methods

        public Transform _bodyTransform;
        public Renderer _bodyRenderer;


        public void Show()
        {
            _bodyTransform.gameObject.SetActive(true);
        }

        public void Hide()
        {
            _bodyTransform.gameObject.SetActive(false);
        }
        #endregion
    }
}
