/*
 * Store popup with a close button and two buy buttons. Each buy calls the "dummy.add_cash" API
 * with a fixed cash amount, 200 or 400, and leaves the result unused. Closing also recomputes the
 * depth of the stacked windows.
 */
using Telreto.ProjectD.Framework.Api;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Framework.Managers;
using System.Collections.Generic;

namespace Telreto.ProjectD.Content.Controllers
{
    public class CashStorePopupController : WindowController
    {
        public CashStorePopupController()
            : base() { }

        protected override void _OnStartSucceeded()
        {
            _BindButtons();
        }

        private void _BindButtons()
        {
            BindButtonClickEvent("_CloseButton", CloseWindow);
            BindButtonClickEvent("_BuyButton1", _OnClickedBuyButton1);
            BindButtonClickEvent("_BuyButton2", _OnClickedBuyButton2);
        }

        public override void CloseWindow()
        {
            base.CloseWindow();
            // Runs after the base close, so the depths are recomputed once this window has closed.
            WindowManager.RefreshStackWindowDepth();
        }

        private void _OnClickedBuyButton1()
        {
            var data = new Dictionary<string, object>();
            data.Add("cash", 200);
            // The success callback is empty and the last argument is null, so the popup changes
            // nothing when the call returns.
            BehaviourSingleton<ApiManager>.Instance.CallApi("dummy.add_cash", data,
                (result) => { }, null);
        }

        private void _OnClickedBuyButton2()
        {
            var data = new Dictionary<string, object>();
            data.Add("cash", 400);
            BehaviourSingleton<ApiManager>.Instance.CallApi("dummy.add_cash", data,
                (result) => { }, null);
        }
    }
}
