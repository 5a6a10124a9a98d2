/*
 * Popup for a locked runner that offers either a rental opening or a purchase, and
 * SetOnlockPurchase enables exactly one of the two widgets. SetRunnerModel must be called first,
 * because both action handlers return early while the model is null. Results arrive through
 * callbacks from RunnerOutGameInfo. On success the popup invokes the registered close callbacks
 * and closes; a shortage of money opens an alert, and a shortage of cash opens the in-app store.
 */
using Telreto.ProjectD.Content.Infos;
using Telreto.ProjectD.Content.Models;
using Telreto.ProjectD.Framework.Controllers;
using UnityEngine;

namespace Telreto.ProjectD.Content.Controllers
{
    public class RunnerOnlockPopupController : WindowController
    {
        /// <summary>
        /// Multicast callback; AddOnClose and RemoveOnClose combine handlers with += and -=.
        /// </summary>
        public delegate void OnClosePopup ();

        private OnClosePopup _onClosePopup;

        private OutGameRunnerModel _runnerModel;

        protected override void _OnAwake ()
        {
            _BindButtons ();
        }

        protected override void _OnEnable ()
        {
        }

        private void _BindButtons ()
        {
            BindButtonClickEvent ("_CloseButton", _OnClickedCloseButton);

            BindButtonClickEvent ("_RentalOpenButton", _OnRentalOpenButton);

            BindButtonClickEvent ("_PurchaseButton", _OnClickedPurchaseRunnerButton);
        }

        public void AddOnClose (OnClosePopup onClose)
        {
            _onClosePopup += onClose;
        }

        public void RemoveOnClose (OnClosePopup onClose)
        {
            _onClosePopup -= onClose; 
        }

        /// <summary>
        /// Notifies listeners before closing, so they can refresh content while the popup still
        /// exists.
        /// </summary>
        private void _OnClickedCloseButton ()
        {
            if (_onClosePopup != null)
            {
                _onClosePopup ();
            }
            CloseWindow ();
        }

        /// <summary>
        /// Opens the unlocked-runner popup bound to the same model, which was already marked
        /// unlocked, then runs the same close path as the close button.
        /// </summary>
        private void _OnSuccessPurchase ()
        {
            WindowController controller;
            if (WindowManager.TryOpenWindow<WindowController> ("RunGame/UI/Popups/RunnerUnlockedPopup", out controller))
            {
                controller.BindDocument ("_RunnerModel", _runnerModel);
                controller.BindButtonClickEvent ("_CloseButton", controller.CloseWindow);
            }

            // 컨텐츠 갱신, 팝업 종료.
            if (_onClosePopup != null)
            {
                _onClosePopup ();
            }
            CloseWindow ();
        }

        private void _OnRentalOpenButton ()
        {
            if (_runnerModel == null)
            {
                return;
            }

            var runnerID = _runnerModel.RunnerID;
            var runnerInfo = BehaviourSingleton<RunnerOutGameInfo>.Instance;
            runnerInfo.TryOpenRentalRunner (runnerID, (PURCHASE_RESULT result) =>
            {
                switch (result)
                {
                    case PURCHASE_RESULT.SUCCEED:
                        // A successful rental reuses the close handler, so listeners are notified
                        // and the popup closes.
                        _OnClickedCloseButton ();
                        break;
                    case PURCHASE_RESULT.INSUFFICIENT_MONEY:
                        _OpenNoMoneyAlertPopup ();
                        break;
                    case PURCHASE_RESULT.ALREADY_UNLOCKED_RUNNER:
                        // An already unlocked runner leaves the popup open without feedback.
                        // Results not listed are ignored.
                        break;
                }
            });
        }

        private void _OnClickedPurchaseRunnerButton ()
        {
            if (_runnerModel == null)
            {
                return;
            }

            var runnerID = _runnerModel.RunnerID;
            var runnerInfo = BehaviourSingleton<RunnerOutGameInfo>.Instance;

            runnerInfo.TryCachingUnlockRunner (runnerID, (PURCHASE_RESULT result) =>
            {
                switch (result)
                {
                    case PURCHASE_RESULT.SUCCEED:
                        // 캐싱구매라면 데이터 상에서는 잠금해제 상태가 된다.
                        _runnerModel.SetUnlockState (true);
                        _OnSuccessPurchase ();
                        break;
                    case PURCHASE_RESULT.INSUFFICIENT_CASH:
                        _OpenInAppPurchasePopup ();
                        // Any other result leaves the popup open.
                        break;
                }
            });
        }

        private void _OpenNoMoneyAlertPopup ()
        {
            WindowController controller;
            if (WindowManager.TryOpenWindow<WindowController> ("RunGame/UI/Popups/SimpleAlertPopup", out controller))
            {
                controller.SetLabelWithTextKey ("_Title", "NoMoneyAlert.Title");
                controller.SetLabelWithTextKey ("_Message", "NoMoneyAlert.Message");
                controller.BindButtonClickEvent ("_CloseButton", controller.CloseWindow);
            }
        }

        private void _OpenInAppPurchasePopup ()
        {
            InAppStorePopupController controller;
            if (WindowManager.TryOpenWindow<InAppStorePopupController> ("RunGame/UI/Popups/InAppStorePopup", out controller))
            {
                controller.SetLabel ("_Title", StringHelper.GetText ("CashStore.Title"));
                // After a store purchase, updates this popup's "_CashLabel" with the current cash
                // and closes only the store, so the user can retry the purchase.
                controller.AddOnPurchaseSucceed (() =>
                {
                    var runnerInfo = BehaviourSingleton<RunnerOutGameInfo>.Instance;
                    if (runnerInfo != null)
                    {
                        SetLabel ("_CashLabel", runnerInfo.GameCash.ToString ());
                    }

                    controller.CloseWindow ();
                });
            }
        }

        public void SetRunnerModel (OutGameRunnerModel runnerModel)
        {
            _runnerModel = runnerModel;

            BindDocument ("_RunnerModel", _runnerModel);
            SetLabelWithTextKey ("_RentalInfo", "RunnerOnlock.RentalInfo", runnerModel.RunnerName);
            SetLabelWithTextKey ("_PurchaseInfo", "RunnerOnlock.PurchaseInfo", runnerModel.RunnerName);
        }

        public void SetOnlockPurchase (bool isRentalOpen)
        {
            ChangeWidgetEnable ("_RentalOpen", isRentalOpen);
            // Exactly one of the rental and purchase widgets is enabled at a time.
            ChangeWidgetEnable ("_Purchase", !isRentalOpen);
        }
    }
}
