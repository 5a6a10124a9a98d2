/*
 * Money exchange window that shows the user's possession model and a log of exchange results.
 * While enabled, it listens to session changes on "possession" and "exchange_log". Possession
 * changes rebind the model, and each new log entry becomes a grid cell. The single button calls
 * the exchange API directly, while the rapid button opens the confirmation alert popup, which
 * makes its own call.
 */
using Telreto.ProjectD.Framework.Api;
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Content.Models;
using Telreto.ProjectD.Framework.Managers;
using System.Collections.Generic;
using Telreto.ProjectD.Framework.Types;

namespace Telreto.ProjectD.Content.Controllers
{
    public class MoneyExchangePopupController : Framework.Controllers.WindowController
    {
        protected override Framework.Types.WindowType WindowType
        {
            get { return Framework.Types.WindowType.NORMAL; }
        }

        protected override void _OnEnable()
        {
            // The log grid is cleared on each enable, so it only shows entries received since the
            // window was last opened.
            ApiManager.RegisterToSession(1, OnChangePossession, "possession", "exchange_log");
            ClearGridCell("_Logs");
        }

        protected override void _OnDisable()
        {
            ApiManager.UnregisterFromSession(OnChangePossession);
        }

        protected override void _OnStartSucceeded()
        {
            _BindButtons();
            _BindModel();
        }

        private void _BindModel()
        {
            PossessionModel model = ModelManager.Instance.UserModel.PossessionModel;
            BindDocument("_PossessionModel", model);
        }

        /// <summary>
        /// Both keys can arrive in one change. Log entries are appended, and the grid is refreshed
        /// once after the whole batch.
        /// </summary>
        private void OnChangePossession(Dictionary<string, object> prev, Dictionary<string, object> changed)
        {
            if (changed.ContainsKey("possession"))
            {
                _BindModel();
            }

            if (changed.ContainsKey("exchange_log"))
            {
                var logList = changed["exchange_log"] as List<object>;
                foreach (var logShChr in logList)
                {
                    var logAsDict = logShChr as Dictionary<string, object>;
                    // Each value is unboxed as long before narrowing, because a boxed long cannot
                    // be unboxed directly to int.
                    var useCash = (int)(long)logAsDict["use_cash"];
                    var getMoney = (int)(long)logAsDict["get_money"];
                    var bonus = (int)(long)logAsDict["bonus"];
                    _AddLogCell(useCash, getMoney, bonus);
                }
                RefreshGrid("_Logs");
            }
        }

        private void _AddLogCell(int useCash, int getMoney, int bonus)
        {
            var cell = AddGridCell<Framework.Controllers.WindowController>("_Logs");
            // "#,0" adds group separators with no decimals, e.g. 12500 becomes 12,500.
            cell.SetLabel("_LogUseCash", useCash.ToString("#,0"));
            cell.SetLabel("_LogGetMoney", getMoney.ToString("#,0"));

            string bonusText = string.Empty;
            // A bonus of 1 or less shows no text. For 2 or more, the "MoneyExchange.Bonus"
            // template is filled with the bonus; a missing template also leaves the label empty.
            if (bonus > 1)
            {
                string memoryTemplateText = string.Empty;
                if (TableManager.Instance.TextTable.TryGetText("MoneyExchange.Bonus", out memoryTemplateText))
                {
                    bonusText = string.Format(memoryTemplateText, bonus);
                }
            }
            cell.SetLabel("_LogsBonus", bonusText);
        }

        private void _BindButtons()
        {
            BindButtonClickEvent("_CloseButton", CloseWindow);
            BindButtonClickEvent("_SingleButton", _OnClickedExchangeButton);
            BindButtonClickEvent("_RapidButton", _OnClickRapidExchangeButton);
        }

        /// <summary>
        /// After closing, the window manager recomputes the depth of the stacked windows still
        /// open.
        /// </summary>
        public override void CloseWindow()
        {
            base.CloseWindow();

            WindowManager.RefreshStackWindowDepth();
        }

        #region #### Event Handler

        private void _OnClickedExchangeButton()
        {
            ApiManager.Instance.CallApi(
                "possession.exchange_money",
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
        }

        private void _OnClickRapidExchangeButton()
        {
            MoneyExchangeAlertPopupController alertPopup;
            WindowManager.TryOpenWindow("UI/Popups/MoneyExchangeAlertPopup", out alertPopup);
        }

        #endregion
    }
}
