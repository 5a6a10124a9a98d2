/*
 * Video ad provider contract: prepare, check availability for each ad type, show an ad and report
 * its reward amount.
 */
using Telreto.ProjectD.Content.Types;
using UnityEngine;

/// <summary>
/// Called when a video ad ends, with a success flag, a reward name and an amount.
/// </summary>
public delegate void RewardVideoAdEnded(bool isSucceed, string rewardName, int amount);

public delegate void AdvertiseFinished(AdvertiseType adType, bool isSucceed, string rewardName, int rewardAmount);

public interface IVideoAdvertiseBinding
{
    bool TryPrepare();
    bool IsAvailable(AdvertiseType advertiseType);
    void ShowVideoAd(AdvertiseType advertiseType, RewardVideoAdEnded onVideoAdEnded);
    int GetRewardAmount(AdvertiseType advertiseType);
}
