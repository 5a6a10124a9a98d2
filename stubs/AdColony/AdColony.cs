// Stands in for the AdColony 2.x Unity plug-in (the global AdColony class and AdColonyAd). No ad
// network is reached: no zone has a video ready, so nothing is shown or rewarded, until a test's own
// call (AdColony.TestMakeV4VCReady) readies one reward video in a zone. Showing it finishes it at
// once with that reward, and the zone is empty again.
using System.Collections.Generic;
using UnityEngine;

public class AdColonyAd
{
}

public class AdColony
{
	public delegate void AdAvailabilityChangeDelegate(bool available, string zoneId);

	public delegate void V4VCResultDelegate(bool success, string name, int amount);

	public delegate void VideoFinishedWithInfoDelegate(AdColonyAd ad);

	public static AdAvailabilityChangeDelegate OnAdAvailabilityChange;
	public static V4VCResultDelegate OnV4VCResult;
	public static VideoFinishedWithInfoDelegate OnVideoFinishedWithInfo;

	private class ReadyReward
	{
		public string Name;
		public int Amount;
	}

	private static Dictionary<string, ReadyReward> _readyRewards = new Dictionary<string, ReadyReward>();

	public static void Configure(string app_version, string app_id, params string[] zone_ids)
	{
		Debug.Log(string.Format("AdColony Configure: app {0}, zones {1}", app_id, string.Join(", ", zone_ids)));
	}

	/// <summary>
	/// Test hook: readies one reward video in the zone, paying the given reward when shown.
	/// </summary>
	public static void TestMakeV4VCReady(string zoneId, string rewardName, int rewardAmount)
	{
		_readyRewards[zoneId] = new ReadyReward { Name = rewardName, Amount = rewardAmount };
		if (OnAdAvailabilityChange != null)
		{
			OnAdAvailabilityChange(true, zoneId);
		}
	}

	public static bool IsVideoAvailable(string zone_id)
	{
		return _readyRewards.ContainsKey(zone_id);
	}

	public static bool IsV4VCAvailable(string zone_id)
	{
		return _readyRewards.ContainsKey(zone_id);
	}

	public static int GetV4VCAmount(string zone_id)
	{
		ReadyReward reward;
		return _readyRewards.TryGetValue(zone_id, out reward) ? reward.Amount : 0;
	}

	public static string GetV4VCName(string zone_id)
	{
		ReadyReward reward;
		return _readyRewards.TryGetValue(zone_id, out reward) ? reward.Name : string.Empty;
	}

	public static bool ShowV4VC(bool prePopup, string zoneId)
	{
		ReadyReward reward;
		if (_readyRewards.TryGetValue(zoneId, out reward) == false)
		{
			return false;
		}

		_readyRewards.Remove(zoneId);
		if (OnVideoFinishedWithInfo != null)
		{
			OnVideoFinishedWithInfo(new AdColonyAd());
		}
		if (OnV4VCResult != null)
		{
			OnV4VCResult(true, reward.Name, reward.Amount);
		}
		if (OnAdAvailabilityChange != null)
		{
			OnAdAvailabilityChange(false, zoneId);
		}
		return true;
	}
}
