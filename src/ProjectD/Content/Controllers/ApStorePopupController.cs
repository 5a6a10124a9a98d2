/*
 * Runs the popup where the player gets action points (AP) for normal or infinite mode. The opener
 * calls SetApStoreState to choose the mode and the title, and every button handler then reads that
 * mode to pick the AP pool. The free button plays a video ad and grants AP in the ad's callback,
 * while the two paid buttons spend 1 or 5 cash for the same number of AP. Results are reported
 * through two optional callbacks, and the opening and some purchases are reported to analytics.
 */
using System;
using Telreto.ProjectD.Framework.Controllers;
using Telreto.ProjectD.Content.Infos;
using Telreto.ProjectD.Content.Types;
using Telreto.ProjectD.Content.Supervisor;
using Telreto.ProjectD.Content.Configs;

namespace Telreto.ProjectD.Content.Controllers
{
    public class ApStorePopupController : WindowController
    {
        private RunGameMode _curGameMode;
        private Action _onApChangeSucceed;
        private Action _onApChangeFailed;

        /// <summary>
        /// Assigns rather than adds, so a second call replaces the earlier handler;
        /// AddOnApChangeFailed behaves the same way.
        /// </summary>
        public void AddOnApChangeSucceed(Action onSucceed)
        {
            _onApChangeSucceed = onSucceed;
        }

        public void AddOnApChangeFailed(Action onFailed)
        {
            _onApChangeFailed = onFailed;
        }

        protected override void _OnOpenWindow()
        {
            if (BehaviourSingleton<GoogleAnalyticsSupervisor>.Instance == null)
                return;

            BehaviourSingleton<GoogleAnalyticsSupervisor>.Instance.ApStoreOpen();
        }

        /// <summary>
        /// Builds the localisation key from two choices. For example, infinite mode with empty AP
        /// gives InfiniteApStore.EmptyTitle, and normal mode with AP left gives
        /// NormalApStore.Title.
        /// </summary>
        public void SetApStoreState(RunGameMode runGameMode, bool isEmptyAP)
        {
            _curGameMode = runGameMode;

            string titleLocalized = String.Empty;

            if(_curGameMode == RunGameMode.INFINITE) {
                titleLocalized = "InfiniteApStore.{0}";
            }
            else {
                titleLocalized = "NormalApStore.{0}";
            }

            if(isEmptyAP == true) {
                titleLocalized = String.Format(titleLocalized, "EmptyTitle");
            }
            else {
                titleLocalized = String.Format(titleLocalized, "Title");
            }

            SetLabel("_Title", StringHelper.GetText(titleLocalized));
        }

        protected override void _OnAwake()
        {
            _BindButtons();
        }

        /// <summary>
        /// Each enable clears the success handler, so a handler must be registered after the window
        /// is enabled to be called. The failure handler is kept.
        /// </summary>
        protected override void _OnEnable()
        {
            _onApChangeSucceed = null;
        }
        
        private void _BindButtons()
        {
            BindButtonClickEvent("_FreeApButton", _OnClickedFreeProduct);
            BindButtonClickEvent("_BuyApButton1", _OnClickedPurchaseProduct);
            BindButtonClickEvent("_BuyApButton2", _OnClickedPurchaseProduct2);
            BindButtonClickEvent("_CloseButton", CloseWindow);
            SetLabel("_PricesFree", StringHelper.GetText("Format.Free"));
            // Price labels are fixed text, matching the literals charged in the click handlers.
            SetLabel("_PricesOne", "1");
            SetLabel("_PricesFive", "5");
        }
        
        /// <summary>
        /// The default amounts 3 and 1 match RunConfig.AD_REWARD_FREE_AP and AD_REWARD_FREE_INF_AP,
        /// and they are used only when the ad reports zero or less.
        /// </summary>
        private void _OnClickedFreeProduct()
        {
            AdvertiseType advertiseType = AdvertiseType.FREE_AP;
            int defaultRewardAmount = 3;
            if (_curGameMode.Equals(RunGameMode.INFINITE))
            {
                advertiseType = AdvertiseType.FREE_INF_AP;
                defaultRewardAmount = 1;
            }

            // The callback reads _curGameMode when it runs, not when the button was pressed, so
            // the AP pool follows the mode at that moment. The window closes for any reward, but
            // AP is granted only for an ActionPoint reward.
            BehaviourSingleton<AdSupervisor>.Instance.ShowVideoAd(advertiseType, (result, rewardName, rewardAmount) =>
            {
                BehaviourSingleton<GoogleAnalyticsSupervisor>.Instance.AdPurchase("free_ap", _curGameMode.ToString());

                CloseWindow();
                if (rewardName.Equals(AdRewardCurrencyName.ActionPoint))
                {
                    int count = rewardAmount;
                    if (count <= 0)
                    {
                        count = defaultRewardAmount;
                    }

                    var info = BehaviourSingleton<RunnerOutGameInfo>.Instance;
                    if (_curGameMode == RunGameMode.INFINITE)
                    {
                        info.AddInfiniteAP(count, true);
                    }
                    else
                    {
                        info.AddNormalAP(count, true);
                    }

                    if (_onApChangeSucceed != null)
                    {
                        _onApChangeSucceed();
                    }
                }
            });
        }

        /// <summary>
        /// Spends 1 cash for 1 AP. Unlike the five-unit purchase, this handler does not report to
        /// analytics and does not call the failure handler when TryUseCash returns false.
        /// </summary>
        private void _OnClickedPurchaseProduct()
        {
            var info = BehaviourSingleton<RunnerOutGameInfo>.Instance;
            var useResult = info.TryUseCash(1);
            if (useResult == true)
            {
                if (_curGameMode == RunGameMode.INFINITE)
                {
                    info.AddInfiniteAP(1, true);
                }
                else
                {
                    info.AddNormalAP(1, true);
                }

                if (_onApChangeSucceed != null)
                {
                    _onApChangeSucceed();
                }
            }
        }

        /// <summary>
        /// Spends 5 cash for 5 AP. When TryUseCash returns false, AP stays unchanged and the
        /// failure handler is called if one is set.
        /// </summary>
        private void _OnClickedPurchaseProduct2()
        {
            var info = BehaviourSingleton<RunnerOutGameInfo>.Instance;
            var useResult = info.TryUseCash(5);
            if (useResult == true)
            {
                if (_curGameMode == RunGameMode.INFINITE)
                {
                    info.AddInfiniteAP(5, true);
                } else {
                    info.AddNormalAP(5, true);
                }
                BehaviourSingleton<GoogleAnalyticsSupervisor>.Instance.UseCash("wings", _curGameMode.ToString(), 5);

                if (_onApChangeSucceed != null)
                {
                    _onApChangeSucceed();
                }
            } else {
                if ( _onApChangeFailed != null)
                    _onApChangeFailed();
            }
        }
    }

}
