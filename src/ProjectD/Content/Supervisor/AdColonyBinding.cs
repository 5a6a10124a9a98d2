/*
 * Adapts AdColony to IVideoAdvertiseBinding by mapping each AdvertiseType to a zone ID string.
 * TryPrepare has to run first: it registers every mapped zone with AdColony and subscribes to its
 * finish events. ShowVideoAd plays only rewarded (V4VC) videos and parks the caller's callback in
 * _onRewardVideoFinished. _OnV4VCFinished then invokes that callback once and clears it. Reward
 * name and amount queries resolve the zone through the same _GetAdID lookup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using Telreto.ProjectD.Content.Types;

namespace Telreto.ProjectD.Content.Supervisor
{
    public class AdColonyBinding : IVideoAdvertiseBinding
    {
        private System.Action<bool> _onVideoFinished = null;
        /// <summary>
        /// Holds the callback for the single pending rewarded video. A second ShowVideoAd before
        /// the result arrives replaces it, so only the latest caller hears the result.
        /// </summary>
        private RewardVideoAdEnded _onRewardVideoFinished = null;

        //FREE_AP
        private const string FREE_AP_01_ID = "ADCOLONY_ZONE_ID_FREE_AP";

        //FREE_INF_AP
        private const string FREE_INF_AP_01_ID = "ADCOLONY_ZONE_ID_FREE_INF_AP";

        //FREE_CRYSTAL
        private const string FREE_CRYSTAL_01_ID = "ADCOLONY_ZONE_ID_FREE_CRYSTAL";

        //Result_Reward
        private const string RESULT_REWARD_01_ID = "ADCOLONY_ZONE_ID_RESULT_REWARD";

        //RENTAL_RUNNER
        private const string RENTAL_RUNNER_01_ID = "ADCOLONY_ZONE_ID_RENTAL_RUNNER";

        /// <summary>
        /// Any type without a case here falls through to string.Empty, and that empty string is
        /// then passed to AdColony as a zone ID.
        /// </summary>
        private string _GetAdID(AdvertiseType type)
        {
            switch (type)
            {
                case AdvertiseType.FREE_AP:
                    {
                        return FREE_AP_01_ID;
                    }
                case AdvertiseType.FREE_INF_AP:
                    {
                        return FREE_INF_AP_01_ID;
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
            string androindAppID = "ADCOLONY_APP_ID";
            string iosID = "1";

            // Lists the five zones that _GetAdID maps to, so all of them are registered in one
            // Configure call.
            string[] zoneIDs =
            {
                _GetAdID(AdvertiseType.FREE_AP),
                _GetAdID(AdvertiseType.FREE_INF_AP),
                _GetAdID(AdvertiseType.FREE_CRYSTAL),
                _GetAdID(AdvertiseType.ADDITIONAL_REWARD),
                _GetAdID(AdvertiseType.RENTAL_RUNNER),
            };

            AdColony.Configure(iosID, androindAppID, zoneIDs);

            // Subscribed with +=, so calling TryPrepare again adds each handler a second time. In
            // that case the second _OnV4VCFinished run finds the callback already cleared.
            AdColony.OnVideoFinishedWithInfo += this._OnVideoFinished;
            AdColony.OnV4VCResult += this._OnV4VCFinished;

            return true;
        }

        /// <summary>
        /// Returns true if either a plain video or a rewarded video is ready. ShowVideoAd checks
        /// only the rewarded kind, so a zone with only a plain video reports true here but plays
        /// nothing there.
        /// </summary>
        public bool IsAvailable(AdvertiseType advertiseType)
        {
            string id = this._GetAdID(advertiseType);

            if (AdColony.IsVideoAvailable(id))
            {
                return true;
            }

            if (AdColony.IsV4VCAvailable(id))
            {
                return true;
            }

            return false;
        }

        public void ShowVideoAd(AdvertiseType advertiseType, RewardVideoAdEnded onVideoAdFinished)
        {
            string id = this._GetAdID(advertiseType);

            // With no rewarded video ready, nothing plays and the callback is neither stored nor
            // invoked.
            if (AdColony.IsV4VCAvailable(id) == true)
            {
                _onRewardVideoFinished = onVideoAdFinished;
                AdColony.ShowV4VC(prePopup: false, zoneId: id);
            }
        }

        /// <summary>
        /// -1 marks a zone whose rewarded video is not ready, which keeps it apart from any amount
        /// AdColony reports.
        /// </summary>
        public int GetRewardAmount(AdvertiseType advertiseType)
        {
            string id = this._GetAdID(advertiseType);

            if (AdColony.IsV4VCAvailable(id))
            {
                return AdColony.GetV4VCAmount(id);
            }
            return -1;
        }

        private void _OnVideoFinished(AdColonyAd adInfo)
        {
        }

        /// <summary>
        /// Clearing after the call makes each stored callback fire at most once per shown video.
        /// </summary>
        private void _OnV4VCFinished(bool result, string name, int amount)
        {
            if (this._onRewardVideoFinished != null)
            {
                this._onRewardVideoFinished.Invoke(result, name, amount);
            }

            this._onRewardVideoFinished = null;
        }

        public Dictionary<AdvertiseType, string> GetRewardNameDict()
        {
            var dict = new Dictionary<AdvertiseType, string>();

            // Enum.GetValues yields one entry per member, and members that share a number repeat a
            // value. The ContainsKey check keeps Add from throwing on such a repeat.
            IEnumerable<AdvertiseType> s = Enum.GetValues(typeof(AdvertiseType)).Cast<AdvertiseType>();
            foreach (AdvertiseType item in s)
            {
                if (dict.ContainsKey(item) == false)
                {
                    string zoneID = _GetAdID(item);
                    dict.Add(item, AdColony.GetV4VCName(zoneID));
                }
            }

            return dict;
        }

        /// <summary>
        /// Unlike GetRewardAmount, this stores whatever AdColony returns without an availability
        /// check, so -1 never appears here from this class.
        /// </summary>
        public Dictionary<AdvertiseType, int> GetRewardAmountDict()
        {
            var dict = new Dictionary<AdvertiseType, int>();

            IEnumerable<AdvertiseType> s = Enum.GetValues(typeof(AdvertiseType)).Cast<AdvertiseType>();
            foreach (AdvertiseType item in s)
            {
                if (dict.ContainsKey(item) == false)
                {
                    string zoneID = _GetAdID(item);
                    dict.Add(item, AdColony.GetV4VCAmount(zoneID));
                }
            }

            return dict;
        }
    }
}
