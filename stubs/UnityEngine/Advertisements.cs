// Stand-in for Unity's UnityEngine (5.x), part: UnityEngine.Advertisements (Unity Ads). No ad is ever
// shown: every Show reports Advertisement.StandInShowResult, which is Failed unless a test's own call
// sets it.
using System;
using UnityEngine.StandIn;

namespace UnityEngine.Advertisements
{
	public enum ShowResult
	{
		Failed = 0,
		Finished = 2
	}

	public class ShowOptions
	{
		public Action<ShowResult> resultCallback { get; set; }
	}

	public static class Advertisement
	{
		private static bool s_Initialized;

		/// <summary>What every Show reports (for tests; Engine.Reset sets it back to Failed).</summary>
		public static ShowResult StandInShowResult { get; set; } = ShowResult.Failed;

		public static bool isSupported { get { return true; } }
		public static bool isInitialized { get { return s_Initialized; } }

		public static void Initialize(string gameId)
		{
			s_Initialized = true;
		}

		/// <summary>Calls the options' result callback at once with StandInShowResult.</summary>
		public static void Show(string zoneId, ShowOptions showOptions)
		{
			Debug.Log("Advertisement.Show(" + zoneId + "): " + StandInShowResult);
			if (showOptions != null && showOptions.resultCallback != null)
				showOptions.resultCallback(StandInShowResult);
		}

		internal static void Internal_Reset()
		{
			s_Initialized = false;
			StandInShowResult = ShowResult.Failed;
		}
	}
}
