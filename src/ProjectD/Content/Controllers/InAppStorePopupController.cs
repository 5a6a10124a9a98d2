/*
 * Drives the crystal store popup: an ad-rewarded free crystal, two market products, and a
 * daily-limited exchange of 3000 game money for 3 crystals. On enable it disables the purchase
 * buttons, asks the purchase service to check consumables, and refreshes labels from market
 * products and ad availability. Ad rewards and market purchases notify a single success callback
 * set through AddOnPurchaseSucceed, which CloseWindow clears. CryptoPlayerPrefs tracks the
 * exchange limit by the time of the last exchange and a count of exchanges made that day.
 */
using System;
using System.Collections.Generic;
using Telreto.ProjectD.Content.Events;
using Telreto.ProjectD.Content.Infos;
using Telreto.ProjectD.Content.Managers;
using Telreto.ProjectD.Content.Supervisor;
using Telreto.ProjectD.Content.Types;
using Telreto.ProjectD.Framework.Controllers;
using UnityEngine;

namespace Telreto.ProjectD.Content.Controllers {
    public class InAppStorePopupController : WindowController {

        /// <summary>
        /// Holds one callback only; each AddOnPurchaseSucceed call replaces the previous one.
        /// </summary>
        private System.Action _onPurchaseSucceed;
        private string _cachedProductID;

        public void AddOnPurchaseSucceed(System.Action purchaseSucceed) {
            _onPurchaseSucceed = purchaseSucceed;
        }

        public override void CloseWindow() {
            _onPurchaseSucceed = null;
            base.CloseWindow();
        }

        protected override void _OnAwake() {
            _BindButtons();
        }

        protected override void _OnEnable() {
            // Buttons stay disabled until consumables are checked: if the check cannot start they
            // are enabled at once, otherwise _OnRestoreSucceed enables them.
            _ChangePurchaseButtonState(false);
            var storeService = InAppPurchaseSupervisor.Instance;
            if(!storeService.TryCheckConsumable(_OnRestoreSucceed)) {
                _ChangePurchaseButtonState(true);
            }
            // This runs last, so the free-crystal button is then set from ad availability.
            _SyncViews();
        }

        protected override void _OnOpenWindow() {
            if(BehaviourSingleton<GoogleAnalyticsSupervisor>.Instance == null) {
                return;
            }
            BehaviourSingleton<GoogleAnalyticsSupervisor>.Instance.InAppStoreOpen();
        }

        private void _SyncViews() {
            var canAvailable = BehaviourSingleton<AdSupervisor>.Instance.IsAvailable(AdvertiseType.FREE_CRYSTAL);
            if (canAvailable) {
                this.SetLabelWithTextKey("_FreeCashTitle", "InAppStore.FreeCrystalAvail");
            } else {
                this.SetLabelWithTextKey("_FreeCashTitle", "InAppStore.FreeCrystalUnavail");
            }
            // The shown amount of 1 matches the fallback the ad reward uses when no positive
            // amount comes back.
            this.SetLabel("_FreeCashAmount", 1.ToString());
            this.ChangeButtonEnable("_FreeCrystalButton", canAvailable);
            var itemSkus = new[] { "frr_crystal_01", "frr_crystal_02" };
            // Product i fills the labels suffixed i+1, so _BuyButton1 and _BuyButton2 line up with
            // the first and second SKU. A product missing from the market leaves its labels
            // unchanged.
            for (int i=0; i<itemSkus.Length; i++) {
                var market = InAppPurchaseSupervisor.Instance;
                var skuName = itemSkus[i];
                var product = market.GetMarketProducts().Find(item => item.ProductID.Equals(skuName));
                if (product != null) {
                    SetLabel("_CashAmount" + (i+1), product.GetProductAmount().ToString());
                    SetLabel("_CashPrice"  + (i+1), product.Price);
                }
            }
            _RefreshExchangeButtonView();
        }

        private void _ChangePurchaseButtonState(bool enable) {
            this.ChangeButtonEnable("_FreeCrystalButton", enable);
            this.ChangeButtonEnable("_CoinCrystalButton", enable);
            this.ChangeButtonEnable("_BuyButton1", enable);
            this.ChangeButtonEnable("_BuyButton2", enable);
            this.ChangeButtonEnable("_FreeCrystalButton", enable);
        }

        private void _OnRestoreSucceed(List<string> productIDs) {
            _ChangePurchaseButtonState(true);
        }

        private void _BindButtons() {
            this.BindButtonClickEvent("_FreeCrystalButton", _OnClickedFreeProduct);
            this.BindButtonClickEvent("_BuyButton1", _OnClickedPurchaseProduct);
            this.BindButtonClickEvent("_BuyButton2", _OnClickedPurchaseProduct2);
            this.BindButtonClickEvent("_CloseButton", this.CloseWindow);
            this.BindButtonClickEvent("_CoinCrystalButton", _OnClickedCoinCrystal);
        }

        private void _OnClickedCoinCrystal() {
            int possibleCount;
            // _TryExchangeCrystalToMoney does not check the daily limit itself, so the exchange
            // runs only after this check passes. The view is refreshed only when the exchange
            // succeeds.
            if (_TryCheckMoneyExchangable(out possibleCount) && _TryExchangeCrystalToMoney()) {
                _RefreshExchangeButtonView();
            }
        }

        private void _OnClickedFreeProduct() {
            BehaviourSingleton<AdSupervisor>.Instance.ShowVideoAd(AdvertiseType.FREE_CRYSTAL, (result, rewardName, rewardAmount) => {
                // The window closes before the reward is applied; CloseWindow nulls the
                // callback, so it is kept first.
                var onPurchaseSucceed = _onPurchaseSucceed;
                CloseWindow();
                BehaviourSingleton<GoogleAnalyticsSupervisor>.Instance.AdPurchase("free_crystal", rewardName);
                // Only a reward named Crystal grants anything, and a zero or negative amount still
                // grants 1. The success callback fires only on this path.
                if (rewardName.Equals("Crystal")) {
                    var outgameInfo = BehaviourSingleton<RunnerOutGameInfo>.Instance;
                    if (rewardAmount <= 0) {
                        outgameInfo.AddCash(1);
                    } else {
                        outgameInfo.AddCash(rewardAmount);
                    }
                    if (onPurchaseSucceed != null) {
                        onPurchaseSucceed();
                    }
                }
            });
        }

        private void _OnClickedPurchaseProduct() {
            _PurchaseProduct("frr_crystal_01");
        }

        private void _OnClickedPurchaseProduct2() {
            _PurchaseProduct("frr_crystal_02");
        }

        private void _PurchaseProduct(string productID) {
            // The ID is stored before the availability check, so it is kept even when the market
            // is unavailable and nothing is bought.
            _cachedProductID = productID;
            var storeService = InAppPurchaseSupervisor.Instance;
            if (!storeService.IsMarketAvailable()) {
                return;
            }
            storeService.PurchaseProduct(productID, _OnPurchasePhasePass, _OnPurchaseSucceed, _OnPurchaseFailed);
        }

        private void _OnPurchaseSucceed(IMarketProduct product) {
            BehaviourSingleton<GoogleAnalyticsSupervisor>.Instance.Purchase(product);
            var cash = product.GetProductAmount();
            // A negative amount stops after the analytics call; an amount of zero still goes
            // through.
            if (cash < 0) {
                return;
            }
            var outgameInfo = BehaviourSingleton<RunnerOutGameInfo>.Instance;
            outgameInfo.AddCash(cash, true);
            // Without game-service sign-in the callback fires right away. Otherwise it waits for
            // the cached data bundle to commit and fires only if that succeeds.
            if (GameServiceSupervisor.Instance.Authenticated == false) {
                if (_onPurchaseSucceed != null) {
                    _onPurchaseSucceed();
                }
                return;
            }
            outgameInfo.CommitCachedDataBundle((result) => {
                if (result) {
                    if (_onPurchaseSucceed != null) {
                        _onPurchaseSucceed();
                    }
                }
            });
        }

        private void _OnPurchaseFailed(MarketErrorCode errCode) {
            // do nothing
        }

        private void _OnPurchasePhasePass(MarketPurchasePhase phase) {
            
        }

        private void _RefreshExchangeButtonView() {
            int possibleCount = 0;
            var exchangable = _TryCheckMoneyExchangable(out possibleCount);
            // The fixed 3 and 3000 shown here match the amounts _TryExchangeCrystalToMoney uses.
            // When the exchange is not possible, the unavailable notice replaces the money icon
            // and price.
            this.SetLabelWithTextKey("_ExchangeUnavail", "InAppStore.ExchangeUnavail");
            this.SetLabel("_ExchangeAmount", 3.ToString());
            this.SetLabel("_ExchangePrice", 3000.ToString());
            this.ChangeWidgetEnable("_ExchangeUnavail", !exchangable);
            this.ChangeWidgetEnable("_ExchangeMoneyIcon", exchangable);
            this.ChangeWidgetEnable("_ExchangePrice", exchangable);
        }

        private bool _TryCheckMoneyExchangable(out int possibleCount) {
            // possibleCount stays -1 when no count applies, including the first exchange ever,
            // which returns true without one.
            possibleCount = -1;
            var dateKey = "latest_money_exchange_time";
            var countKey = "money_exchange_count";
            var outgameInfo = BehaviourSingleton<RunnerOutGameInfo>.Instance;

            // Money is checked before the daily limit, so a player below 3000 sees the exchange as
            // unavailable even with exchanges left.
            if (outgameInfo.GameMoney < 3000) {
                return false;
            }

            if (!CryptoPlayerPrefs.HasKey(dateKey)) {
                return true;
            }
            var binaryTime = CryptoPlayerPrefs.GetLong(dateKey);
            // 마지막 교환 시간
            var exchangeDateTime = DateTime.FromBinary(binaryTime);
            var now = DateTime.Now;

            // 날짜별로 초기화. 시간 관계없이 날짜 비교.
            exchangeDateTime = new DateTime(exchangeDateTime.Year, exchangeDateTime.Month, exchangeDateTime.Day);
            now              = new DateTime(now.Year             ,               now.Month,               now.Day);

            var dateSpan = now.Subtract(exchangeDateTime);
            
            // 하루가 지났으면 초기화
            if (dateSpan.Days > 0) {
                // On a new day the check itself resets the stored count, and 3 exchanges become
                // available.
                possibleCount = 3;
                CryptoPlayerPrefs.SetInt(countKey, 0);
                return true;
            } 
            
            // 하루 초기화가 되지 않았으면
            var usedCount = CryptoPlayerPrefs.GetInt(countKey);
            // Example: 2 exchanges used today leaves 1 and returns true; 3 used leaves 0 and
            // returns false with -1. A current date earlier than the last exchange also falls
            // through to this count.
            possibleCount = 3 - usedCount;
            if (possibleCount > 0) {
                return true;
            }
            possibleCount = -1;
            return false;
        }

        private bool _TryExchangeCrystalToMoney() {
            var outgameInfo = BehaviourSingleton<RunnerOutGameInfo>.Instance;
            // If the money cannot be spent nothing changes. Otherwise 3 crystals are added, and
            // the time and same-day count are recorded.
            if (!outgameInfo.TryUseGameMoney(3000)) {
                return false;
            }
            outgameInfo.AddCash(3);
            var binaryTime = DateTime.Now.ToBinary();
            CryptoPlayerPrefs.SetLong("latest_money_exchange_time", binaryTime);
            var usedCount = CryptoPlayerPrefs.GetInt("money_exchange_count", 0);
            CryptoPlayerPrefs.SetInt("money_exchange_count", usedCount+1);
            return true;
        }
    }
}
