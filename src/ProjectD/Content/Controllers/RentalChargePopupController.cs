/*
 * A popup that offers three ways to make a runner usable: watching a video ad, a cash rental, or
 * opening the unlock purchase popup. Each button handler returns at once until SetRunnerModel has
 * stored a model. A successful rental rebinds that model to the view through _RefreshPopup. A cash
 * rental that reports insufficient cash opens the in-app store, and a purchase there updates this
 * popup's cash label.
 */
using UnityEngine;
using Telreto.ProjectD.Framework.Types;
using Telreto.ProjectD.Framework.Models;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Content.Types;
using Telreto.ProjectD.Content.Infos;
using Telreto.ProjectD.Content.Models;
using Telreto.ProjectD.Content.Supervisor;


namespace Telreto.ProjectD.Content.Controllers
{
    /// <summary>
    /// 사용할 수 없는 부대원 임대
    ///<para></para>
    /// 임대권 요청, 캐시 구매 부대원, 광고보고 임대권 중 한개 방식으로 임대 시킬 수 있다.
    /// </summary>
    public class RentalChargePopupController : WindowController
    {
        public delegate void OnClosePopup();

        /// <summary>
        /// Multicast chain of close listeners; it stays null until AddOnClose adds one, which is
        /// why the close handler checks it before invoking.
        /// </summary>
        OnClosePopup _onClosePopup;

        OutGameRunnerModel _runnerModel;


        #region WindowController override methods

        protected override void _OnAwake()
        {
            // Buttons are bound once in awake, since _OnEnable does nothing.
            _BindButtons();
        }

        protected override void _OnEnable()
        {
        }

        #endregion // WindowController override methods

        #region event handle methods

        void _BindButtons()
        {
            BindButtonClickEvent("_CloseButton", _OnClickedCloseButton);
            BindButtonClickEvent("_AdsRentalButton", _OnClickedAdsRentalButton);
            // The cash rental button is routed to _OnClickedRentalButton.
            BindButtonClickEvent("_CashRentalButton", _OnClickedRentalButton);
            BindButtonClickEvent("_PurchaseButton", _OnClickedPurchaseRunnerButton);
        }


        public void AddOnClose(OnClosePopup onClose)
        {
            _onClosePopup += onClose;
        }

        public void RemoveOnClose(OnClosePopup onClose)
        {
            _onClosePopup -= onClose;
        }

        void _OnClickedCloseButton()
        {
            // Listeners run before the window closes, and only on this button; closing through the
            // unlock popup skips them.
            if (_onClosePopup != null)
                _onClosePopup();

            CloseWindow();
        }

        /// <summary>
        /// 광고보고 임대권 요청
        /// </summary>
        void _OnClickedAdsRentalButton()
        {
            if (_runnerModel == null)
                return;

            // Both the info singleton and the runner ID are captured before the ad starts, so the
            // callback rents the runner shown at click time even if SetRunnerModel changes
            // _runnerModel meanwhile.
            var runnerOutGameInfo = BehaviourSingleton<RunnerOutGameInfo>.Instance;

            var runnerId = _runnerModel.RunnerID;
            BehaviourSingleton<AdSupervisor>.Instance.ShowVideoAd(AdvertiseType.RENTAL_RUNNER, (result, rewardName, amount) =>
                {
                    // A false ad result ends here, with no analytics event and no rental request.
                    if (result == false)
                        return;

                    BehaviourSingleton<GoogleAnalyticsSupervisor>.Instance.AdPurchase("free_mercenary", runnerId);
                    runnerOutGameInfo.TryAddRentCountRunner(runnerId, 3, addResult =>
                    {
                        // Only SUCCEED is handled; any other result is ignored, unlike the cash
                        // path, which also opens the store on INSUFFICIENT_CASH.
                        switch (addResult)
                        {
                            case PURCHASE_RESULT.SUCCEED:
                                _RefreshPopup();
                                break;
                        }
                    }, false);
                });
        }
        /// <summary>
        /// 임대권 요청
        /// </summary>
        void _OnClickedRentalButton()
        {
            if (_runnerModel == null)
                return;

            var runnerId = _runnerModel.RunnerID;
            var runnerOutGameInfo = BehaviourSingleton<RunnerOutGameInfo>.Instance;
            // Same request as the ad path but with true as the last argument.
            runnerOutGameInfo.TryAddRentCountRunner(runnerId, 3, result =>
                {
                    switch (result)
                    {
                        case PURCHASE_RESULT.SUCCEED:
                            _RefreshPopup();
                            break;

                        // Lack of cash sends the player to the in-app store instead of failing
                        // silently.
                        case PURCHASE_RESULT.INSUFFICIENT_CASH:
                            _OpenInAppPurchasePopup();
                            break;
                    }
                }, true);
        }

        /// <summary>
        ///부대원을 잠금해제하여 임대시킨다.
        /// </summary>
        void _OnClickedPurchaseRunnerButton()
        {
            if (_runnerModel == null)
                return;

            RunnerOnlockPopupController runnerOnlockPopupController;
            if (WindowManager.TryOpenWindow<RunnerOnlockPopupController>("RunGame/UI/Popups/RunnerOnlockPopup",
                out runnerOnlockPopupController))
            {
                BehaviourSingleton<GoogleAnalyticsSupervisor>.Instance.Join();
                runnerOnlockPopupController.SetRunnerModel(_runnerModel);
                runnerOnlockPopupController.SetOnlockPurchase(false);
                // Closing the unlock popup also closes this one, through CloseWindow directly and
                // without invoking _onClosePopup.
                runnerOnlockPopupController.AddOnClose(() => { CloseWindow(); });
            }
        }

        void _OpenInAppPurchasePopup()
        {
            InAppStorePopupController inAppStorePopupController;
            if (WindowManager.TryOpenWindow("RunGame/UI/Popups/InAppStorePopup", out inAppStorePopupController))
            {
                inAppStorePopupController.SetLabel("_Title", StringHelper.GetText("CashStore.Title"));
                // After a purchase the cash label is updated from the singleton, if it exists, and
                // the store popup is closed.
                inAppStorePopupController.AddOnPurchaseSucceed(() =>
                    {
                        var runnerOutGameInfo = BehaviourSingleton<RunnerOutGameInfo>.Instance;
                        if (runnerOutGameInfo != null)
                            SetLabel("_CashLabel", runnerOutGameInfo.GameCash.ToString());

                        inAppStorePopupController.CloseWindow();
                    });
            }
        }

        #endregion // event handle methods

        /// <summary>
        /// Runner Canvas를 통해서 보여줄 runner 모델을 전달받는다.
        /// </summary>
        /// <param name="runnerModel"></param>
        public void SetRunnerModel(OutGameRunnerModel runnerModel)
        {
            // Storing the model refreshes the view at once; a null model is bound as is and leaves
            // every button handler inert.
            _runnerModel = runnerModel;
            _RefreshPopup();
        }

        /// <summary>
        /// 현재 팝업 상태 정보를 갱신한다.
        /// </summary>
        void _RefreshPopup()
        {
            // The whole model is rebound, so any change to its values shows after a successful
            // rental.
            BindDocument("_RunnerModel", _runnerModel);
        }
    }
}
