/*
 * Sends Google Analytics screen views, events and transactions through one GoogleAnalyticsV4
 * component that _OnStart creates from a prefab. Startup must finish before the other methods take
 * effect. Each of them returns quietly while the component is missing, so calls made earlier or
 * after a failed start are dropped. Screen methods send a fixed screen name, while Purchase,
 * AdPurchase, StartGame and UseCash build event and transaction hits from their arguments.
 */
using System.Collections;
using UnityEngine;
using System;
using System.Collections.Generic;
using Telreto.ProjectD.Content.Protos;
using Telreto.ProjectD.Content.Helpers;

namespace Telreto.ProjectD.Content.Supervisor
{
    public class GoogleAnalyticsSupervisor : BehaviourSingleton<GoogleAnalyticsSupervisor>
    {
        /// <summary>
        /// Set once by _OnStart. Null means startup has not finished or has failed, and every
        /// logging method checks it before sending.
        /// </summary>
        private GoogleAnalyticsV4 _cachedGav4;

        protected override IEnumerator _OnStart(Action<StartState> onResult)
        {
            // Waits one frame before loading the template, so the result is never reported in the
            // frame the coroutine starts.
            yield return null;

            GameObject templatePrefab;
            // A missing prefab ends startup as FAILED and leaves _cachedGav4 null.
            if (BehaviourSingleton<ResourceManager>.Instance.TryLoadPrefab("RunGame/Templates/GoogleAnalytics", out templatePrefab) == false)
            {
                onResult.Invoke(StartState.FAILED);
                yield break;
            }
            // The clone is parented under this object, so it lives as long as the supervisor. A
            // clone without a GoogleAnalyticsV4 component also counts as a failed start.
            Transform gav4Transform = CloningHelper.Clone(this.transform, templatePrefab.transform);
            _cachedGav4 = gav4Transform.gameObject.GetComponent<GoogleAnalyticsV4>();
            if (_cachedGav4 == null)
            {
                onResult.Invoke(StartState.FAILED);
                yield break;
            }

            onResult.Invoke(StartState.SUCCEEDED);
        }

        public void StartSession()
        {
            if (_cachedGav4 == null)
            { return; }

            _cachedGav4.StartSession();
        }

        public void StopSession()
        {
            if (_cachedGav4 == null)
            { return; }

            _cachedGav4.StopSession();
        }

        public void Signin()
        {
            if (_cachedGav4 == null)
            { return; }

            // The screen-view methods from here on differ only in the screen name they send.
            _cachedGav4.LogScreen(new AppViewHitBuilder().SetScreenName("SignIn"));
        }

        public void TeamViewOpen()
        {
            if (_cachedGav4 == null)
            { return; }

            _cachedGav4.LogScreen(new AppViewHitBuilder().SetScreenName("TeamView"));
        }

        public void InAppStoreOpen()
        {
            if (_cachedGav4 == null)
            { return; }

            _cachedGav4.LogScreen(new AppViewHitBuilder().SetScreenName("InAppStore"));
        }

        public void ApStoreOpen()
        {
            if (_cachedGav4 == null)
            { return; }

            _cachedGav4.LogScreen(new AppViewHitBuilder().SetScreenName("ApStore"));
        }

        public void GameResultOpen()
        {
            if (_cachedGav4 == null)
            { return; }

            _cachedGav4.LogScreen(new AppViewHitBuilder().SetScreenName("GameResult"));
        }

        public void GameStart()
        {
            if (_cachedGav4 == null)
            { return; }

            _cachedGav4.LogScreen(new AppViewHitBuilder().SetScreenName("InGame"));
        }

        public void RentOpen()
        {
            if (_cachedGav4 == null)
            { return; }

            _cachedGav4.LogScreen(new AppViewHitBuilder().SetScreenName("RentOpen"));
        }

        public void Join()
        {
            if (_cachedGav4 == null)
            { return; }

            _cachedGav4.LogScreen(new AppViewHitBuilder().SetScreenName("Join"));
        }

        //IAP 구매 통계.
        public void Purchase(IMarketProduct product)
        {
            if (_cachedGav4 == null)
            { return; }

            try
            {
                // Parses the store's price text with the current culture's currency rules, so
                // under a Korean culture "₩1,200" gives 1200. The event value is that price cut to
                // a whole number, while the transaction revenue keeps any fraction.
                double price = double.Parse(product.Price, System.Globalization.NumberStyles.Currency);
                _cachedGav4.LogEvent(new EventHitBuilder()
                    .SetEventCategory("IAP")
                    .SetEventAction(product.ProductID)
                    .SetEventLabel(product.Title)
                    .SetEventValue((long)price));

                // The product ID doubles as the transaction ID, tax and shipping are zero, and the
                // currency is always reported as KRW whatever the price text held.
                _cachedGav4.LogTransaction(new TransactionHitBuilder()
                   .SetTransactionID(product.ProductID)
                   .SetAffiliation(product.Title)
                   .SetRevenue(price)   // Grand Total.
                   .SetTax(0)
                   .SetShipping(0)
                   .SetCurrencyCode("KRW"));
            }
            catch (Exception)
            {
                // A price that fails to parse sends no event or transaction. Only a non-fatal
                // exception hit naming the product and its raw price is logged.
                _cachedGav4.LogException(new ExceptionHitBuilder()
                        .SetExceptionDescription(string.Format("IAP price Parse Error(id:{0}, price:{1}", product.ProductID, product.Price))
                        .SetFatal(false));
            }
        }

        //광고 구매 통계.
        public void AdPurchase(string product, string title)
        {
            if (_cachedGav4 == null)
            { return; }

            // Ad purchases carry no price, so both the event value and the revenue are the fixed
            // amount 5.
            _cachedGav4.LogEvent(new EventHitBuilder()
               .SetEventCategory("AdPurchase")
               .SetEventAction(product)
               .SetEventLabel(title)
               .SetEventValue(5));

            _cachedGav4.LogTransaction(new TransactionHitBuilder()
               .SetTransactionID(product)
               .SetAffiliation(title)
               .SetRevenue(5)   // Grand Total.
               .SetTax(0)
               .SetShipping(0)
               .SetCurrencyCode("KRW"));
        }

        public void StartGame(string gameMode, List<string> runnerIDs)
        {
            if (_cachedGav4 == null)
            { return; }

            string log = string.Empty;
            // Sorts the caller's list in place, so the same set of runners gives the same label
            // whatever order they arrive in.
            runnerIDs.Sort();
            foreach (string runnerID in runnerIDs)
            {
                // IDs whose name key cannot be parsed are skipped and the rest are joined with
                // underscores, so names A then B become "A_B". An empty or fully skipped list
                // leaves the label empty.
                string runnerName = RunnerIDPasingHelper.ParseRunnerNameKey(runnerID);
                if (string.IsNullOrEmpty(runnerName))
                { continue; }

                if (string.IsNullOrEmpty(log) == true)
                {
                    log = string.Format("{0}", runnerName);
                }
                else
                {
                    log = string.Format("{0}_{1}", log, runnerName);
                }
            }

            // With gameMode "solo" the action becomes "start_solo".
            string action = string.Format("start_{0}", gameMode);

            _cachedGav4.LogEvent(new EventHitBuilder()
                .SetEventCategory("GameStart")
                .SetEventAction(action)
                .SetEventLabel(log)
                .SetEventValue(0));
        }

        public void UseCash(string product, string title, int amount)
        {
            if (_cachedGav4 == null)
            { return; }

            string action = string.Format("buy_{0}", product);

            // The event action is the raw product string, and the value is the amount passed in.
            _cachedGav4.LogEvent(new EventHitBuilder()
                .SetEventCategory("UseCash")
                .SetEventAction(product)
                .SetEventLabel(title)
                .SetEventValue(amount));

        }
    }
}
