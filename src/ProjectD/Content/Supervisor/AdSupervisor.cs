/*
 * Chooses between two video ad providers, AdColony first and a Unity Ads component second, both
 * for availability checks and for showing rewarded videos. It also caches reward names and amounts
 * from AdColony, but only outside the two run scenes. _OnAwake prepares both providers. The Unity
 * binding is kept only if its preparation succeeds, so every later use checks it for null.
 */
using System.Collections.Generic;
using UnityEngine;


using Telreto.ProjectD.Content.Types;
using Telreto.ProjectD.Content.Configs;
using Telreto.ProjectD.Content.Singletons;

namespace Telreto.ProjectD.Content.Supervisor
{
    public class AdSupervisor : BehaviourSingleton<AdSupervisor>
    {
        private IVideoAdvertiseBinding _unityAdBinding = null;
        /// <summary>
        /// Replaced again in _OnAwake. The other binding stays null unless its preparation
        /// succeeds.
        /// </summary>
        private IVideoAdvertiseBinding _adColonyBinding = new AdColonyBinding();



        /// <summary>
        /// Replaced whole by the availability callback, and empty until that first fires outside
        /// the run scenes.
        /// </summary>
        private Dictionary<AdvertiseType, string> _rewardNameDict = new Dictionary<AdvertiseType, string>();
        private Dictionary<AdvertiseType, int> _rewardAmountDict = new Dictionary<AdvertiseType, int>();


        public IVideoAdvertiseBinding AdColonyBinding
        {
            get { return this._adColonyBinding; }
        }



        #region LIFE_CYCLE


        protected override void _OnAwake()
        {
            this._adColonyBinding = new AdColonyBinding();
            // Every AdColony availability change refreshes the reward caches. The result of
            // TryPrepare below is not acted on.
            AdColony.OnAdAvailabilityChange += _AdColonyAdAvailableChanged;

            if (this._adColonyBinding.TryPrepare()) {
                // OK;
            }

            // The component stays on this object even when its preparation fails.
            UnityAdBinding binding = base.gameObject.AddComponent<UnityAdBinding>();
            if (binding.TryPrepare()) {
                this._unityAdBinding = binding;
            }
        }

        private void _AdColonyAdAvailableChanged(bool result, string zoneID)
        {
            // Inside the two run scenes, the caches keep their old values. The cast relies on the
            // field holding an AdColonyBinding, as _OnAwake sets it.
            string curLevelName = Application.loadedLevelName;
            if (curLevelName.Equals("RunGame") || curLevelName.Equals("RunGameInfinite")) {
                // 인게임에서는 보상내용 갱신을 무시한다.
                return;
            }

            AdColonyBinding adColonyBind = this._adColonyBinding as AdColonyBinding;
            this._rewardNameDict = adColonyBind.GetRewardNameDict();
            this._rewardAmountDict = adColonyBind.GetRewardAmountDict();
        }


        #endregion


        #region AD_HANDLING


        /// <summary>
        /// True if either provider can show this ad type.
        /// </summary>
        public bool IsAvailable(AdvertiseType adType)
        {
            if (this._adColonyBinding.IsAvailable(adType)) {
                return true;
            }
            if (this._unityAdBinding != null && this._unityAdBinding.IsAvailable(adType)) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The amount always comes from AdColony, even when Unity would show the ad.
        /// </summary>
        public int GetAdRewardAmount(AdvertiseType adType)
        {
            return this._adColonyBinding.GetRewardAmount(adType);
        }

        /// <summary>
        /// AdColony wins when both are available, and the watch-ad achievement is incremented by 1
        /// before showing. If neither is available, nothing happens and onVideoFinished is never
        /// called.
        /// </summary>
        public void ShowVideoAd(AdvertiseType adType, RewardVideoAdEnded onVideoFinished)
        {
            if (this._adColonyBinding.IsAvailable(adType))
            {
                // GPGS 업적 '다시 한 번 받기'
                GameServiceSupervisor.Instance.IncrementAchievement("YOUR_ACHIEVEMENT_ID_WATCH_AD", 1.0f, null);
                this._adColonyBinding.ShowVideoAd(adType, onVideoFinished);
                return;
            }

            if (this._unityAdBinding != null && this._unityAdBinding.IsAvailable(adType))
            {
                // GPGS 업적 '다시 한 번 받기'
                GameServiceSupervisor.Instance.IncrementAchievement("YOUR_ACHIEVEMENT_ID_WATCH_AD", 1.0f, null);
                this._unityAdBinding.ShowVideoAd(adType, onVideoFinished);
                return;
            }
        }


        /// <summary>
        /// Always returns true. A missing type leaves the name null and the amount 0. A null, empty
        /// or "undefined" name falls back to a fixed name per type, and types without a case keep
        /// their null or "undefined" name.
        /// </summary>
        public bool TryGetRewardInfo(AdvertiseType type, out string rewardName, out int amount)
        {
            rewardName = string.Empty;
            amount = 0;

            this._rewardNameDict.TryGetValue(type, out rewardName);
            this._rewardAmountDict.TryGetValue(type, out amount);

            if (string.IsNullOrEmpty(rewardName) || rewardName.Equals("undefined"))
            {
                switch (type)
                {
                case AdvertiseType.RENTAL_RUNNER:
                    rewardName = "Rental";
                    break;
                case AdvertiseType.FREE_CRYSTAL:
                    rewardName = "Crystal";
                    break;
                case AdvertiseType.FREE_AP:
                    rewardName = "ActionPoint";
                    break;
                case AdvertiseType.FREE_INF_AP:
                    rewardName = "ActionPoint";
                    break;
                case AdvertiseType.ADDITIONAL_REWARD:
                    rewardName = "Money";
                    break;
                }
            }

            return true;
        }

        #endregion
    }
}
