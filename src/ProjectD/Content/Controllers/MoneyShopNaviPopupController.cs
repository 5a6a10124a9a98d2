/*
 * Popup with a cancel button that closes it and a go-shop button; both are bound once the window
 * has started.
 */
using Telreto.ProjectD.Framework.Managers;

namespace Telreto.ProjectD.Content.Controllers
{
    public class MoneyShopNaviPopupController : Framework.Controllers.WindowController
    {
        /// <summary>
        /// Declared as a normal window type, as the money exchange and dialogue windows are.
        /// </summary>
        protected override Framework.Types.WindowType WindowType
        {
            get { return Framework.Types.WindowType.NORMAL; }
        }

        protected override void _OnDestroy()
        {
        }

        protected override void _OnStartSucceeded()
        {
            _BindButtons();
        }

        private void _BindButtons()
        {
            BindButtonClickEvent("_Cancel", _OnClickedCancelButton);
            BindButtonClickEvent("_GoShop", _OnClickGoShopButton);
        }

        #region Event handler

        private void _OnClickedCancelButton()
        {
            CloseWindow();
        }

        private void _OnClickGoShopButton()
        {
        }

        #endregion
    }
}
