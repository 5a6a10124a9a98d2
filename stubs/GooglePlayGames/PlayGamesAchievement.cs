// Stands in for Google Play Games 0.9.x's PlayGamesAchievement: an achievement's reported progress.
// ReportProgress hands the percentage on to PlayGamesPlatform.ReportProgress.
using System;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
	public class PlayGamesAchievement : IAchievement
	{
		private readonly PlayGamesPlatform _platform;

		internal PlayGamesAchievement(PlayGamesPlatform platform, string id)
		{
			_platform = platform;
			this.id = id;
		}

		public string id { get; private set; }

		public double percentCompleted { get; set; }

		public bool completed
		{
			get { return percentCompleted >= 100.0; }
		}

		public void ReportProgress(Action<bool> callback)
		{
			_platform.ReportProgress(id, percentCompleted, callback);
		}
	}
}
