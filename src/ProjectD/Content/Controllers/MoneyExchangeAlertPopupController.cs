/*
 * Confirmation popup for a rapid money exchange. Each time it is enabled, it finds its labels,
 * binds the buttons and fills in how many exchanges will run, their price and the minimum money
 * gained, all from the user's possession data and the money exchange table. OK sends the rapid
 * exchange API call, and Cancel only closes the window.
 */
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Protos;
using Telreto.ProjectD.Framework.Managers;
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Content.Models;
using Telreto.ProjectD.Framework.Tables;
using Telreto.ProjectD.Framework.Api;
using Telreto.ProjectD.Framework.Configs;

namespace Telreto.ProjectD.Content.Controllers
{
    public class MoneyExchangeAlertPopupController : Framework.Controllers.WindowController
    {
        private UILabel _tryCountLabel;
        private UILabel _requiredPrice;
        private UILabel _minGainMoney;

        #region Initializing methods

        protected override void _OnStartSucceeded()
        {
            _BindViews();
        }

        protected override void _OnEnable()
        {
            _BindViews();
            _BindButtons();
            _SetExchangeData();
        }

        #endregion

        #region Binding methods

        /// <summary>
        /// Runs on start and on every enable; once the count label is found, later calls return at
        /// once. Lookups stop at the first missing view.
        /// </summary>
        private void _BindViews()
        {
            if (_tryCountLabel != null) return;
            if (this.TryFindFirstUIView("_RapidExchangeCount", out _tryCountLabel) == false) return;
            if (this.TryFindFirstUIView("_RequiredPrice", out _requiredPrice) == false) return;
            if (this.TryFindFirstUIView("_MinGainMoney", out _minGainMoney) == false) return;
        }

        private void _BindButtons()
        {
            BindButtonClickEvent("_CancelButton", _OnClickedCancelButton);
            BindButtonClickEvent("_OKButton", _OnClickedOKButton);
        }

        #endregion

        #region Event handler

        private void _OnClickedCancelButton()
        {
            CloseWindow();
        }

        /// <summary>
        /// The window closes right after the request is issued, without waiting for the response;
        /// the callback only hands error codes to ApiErrorHelper.
        /// </summary>
        private void _OnClickedOKButton()
        {
            ApiManager.Instance.CallApi(
                "possession.rapid_exchange_money",
                null,
                null,
                (code, msg, param) =>
                {
                    var isHandled = ApiErrorHelper.TryProcessError(WindowManager, code, msg, param);
                    if (isHandled == false)
                    {
                    }

                    return;
                }
            );

            CloseWindow();
        }

        #endregion

        /// <summary>
        /// Requires _BindViews to have found all three labels, since each is written without a null
        /// check.
        /// </summary>
        private void _SetExchangeData()
        {
            var userModel = ModelManager.Instance.UserModel;
            var possessionModel = userModel.PossessionModel;

            var moneyExchangeTable = TableManager.Instance.MoneyExchangeTable;

            var curCount = possessionModel.CurMoneyExchangeCount;

            // The table's rapid count is capped by the user's remaining exchanges; a table count
            // of 10 with 4 remaining shows 4.
            var tryCount = moneyExchangeTable.GetRapidAbleCount(curCount);
            if (tryCount > possessionModel.RestExchangeCount)
                tryCount = possessionModel.RestExchangeCount;

            _tryCountLabel.text = StringHelper.GetText(
                "MoneyExchangeAlertPopup.RapidCount",
                tryCount
            );

            // Price and amount use the same count and VIP level as the shown try count, so the
            // three labels describe one request. "N0" adds group separators without decimals, e.g.
            // 1234567 becomes 1,234,567 in an English culture.
            _requiredPrice.text = string.Format(
                "{0:N0}",
                moneyExchangeTable.GetExchangePrice(curCount, userModel.AdventurerModel.VipLevel, tryCount)
            );

            _minGainMoney.text = string.Format(
                "{0:N0}",
                moneyExchangeTable.GetExchangeAmount(curCount, userModel.AdventurerModel.VipLevel, tryCount)
            );
        }

    }
}
