/*
 * Plays Unity Ads rewarded videos through IVideoAdvertiseBinding. TryPrepare initializes the SDK
 * and attaches one result handler to a shared ShowOptions. ShowVideoAd records the ad type and
 * callback, then shows the placement. When the result arrives, the handler fetches the reward name
 * and amount for the recorded type from AdSupervisor, invokes the callback once, and clears it.
 * Reward amounts come from the AdColony binding held by AdSupervisor.
 */
using UnityEngine;
using UnityEngine.Advertisements;

using Telreto.ProjectD.Content.Types;

namespace Telreto.ProjectD.Content.Supervisor
{
    public class UnityAdBinding : MonoBehaviour, IVideoAdvertiseBinding
    {
        private const string _unityAdGameID = "UNITY_ADS_GAME_ID";
        private AdvertiseType _lastAdvertiseType;
        private RewardVideoAdEnded _rewardVideoEnded;
        private ShowOptions _ShowOption = new ShowOptions();

        /// <summary>
        /// All four mapped types share a single placement. FREE_INF_AP has no case in _GetAdID, so
        /// it gets string.Empty.
        /// </summary>
        private const string FREE_AP_01_ID = "rewardedVideo";
        private const string FREE_CRYSTAL_01_ID = "rewardedVideo";
        private const string RESULT_REWARD_01_ID = "rewardedVideo";
        private const string RENTAL_RUNNER_01_ID = "rewardedVideo";

        private string _GetAdID(AdvertiseType type)
        {
            switch (type)
            {
                case AdvertiseType.FREE_AP:
                    {
                        return FREE_AP_01_ID;
                    }
                case AdvertiseType.FREE_CRYSTAL:
                    {
                        return FREE_CRYSTAL_01_ID;
                    }
                case AdvertiseType.RENTAL_RUNNER:
                    {
                        return RENTAL_RUNNER_01_ID;
                    }
                case AdvertiseType.ADDITIONAL_REWARD:
                    {
                        return RESULT_REWARD_01_ID;
                    }
            }

            return string.Empty;
        }

        public bool TryPrepare()
        {
            Advertisement.Initialize(_unityAdGameID);
            // Attached with +=, so a repeat TryPrepare adds a second handler, which then finds the
            // callback already cleared.
            _ShowOption.resultCallback += _OnAdsShowResultCallBack;
            
            return true;
        }

        /// <summary>
        /// Ignores advertiseType. True only means the SDK is supported and initialized, not that a
        /// video for this placement is ready.
        /// </summary>
        public bool IsAvailable(AdvertiseType advertiseType)
        {
            if(Advertisement.isSupported == false)
            {
                return false;
            }

            if (Advertisement.isInitialized == false)
            {
                return false;
            }

            return true;
        }

        public void ShowVideoAd(AdvertiseType advertiseType, RewardVideoAdEnded onVideoAdFinished)
        {
            if (this.IsAvailable(advertiseType) == false)
            {
                return;
            }

            // Stored before Show so the result handler knows which type's reward to look up.
            _lastAdvertiseType = advertiseType;
            _rewardVideoEnded = onVideoAdFinished;

            string id = this._GetAdID(advertiseType);
            Advertisement.Show(id, _ShowOption);
        }

        public int GetRewardAmount(AdvertiseType advertiseType)
        {
            AdSupervisor supervisor = BehaviourSingleton<AdSupervisor>.Instance;

            int rewardAmonut = supervisor.AdColonyBinding.GetRewardAmount(advertiseType);
            return rewardAmonut;
        }

        private void _OnAdsShowResultCallBack(ShowResult result)
        {
            if (result == ShowResult.Finished)
            {
                if (this._rewardVideoEnded != null)
                {
                    int amount = 0;
                    string name = string.Empty;

                    // The reward is looked up when the video ends, using the type recorded by the
                    // most recent ShowVideoAd.
                    BehaviourSingleton<AdSupervisor>.Instance.TryGetRewardInfo(_lastAdvertiseType, out name, out amount);

                    this._rewardVideoEnded.Invoke(true, name, amount);
                    Debug.LogWarning("[UnityAds Result] "+ name+ " / "+ amount);
                }

            }
            else        //실패 
            {
                // Every result other than Finished, such as Skipped or Failed, reports false with
                // an empty name and zero amount.
                Debug.LogWarning("[UnityAds Result] FAILED");
                if (this._rewardVideoEnded != null)
                {
                    this._rewardVideoEnded.Invoke(false, string.Empty, 0);
                }
            }

            // Cleared on both branches, so a later result cannot reach an old caller.
            _rewardVideoEnded = null;
        }
    }
}
