// Stands in for Google Play Games 0.9.x's PlayGamesPlatform, the Social platform that Activate()
// makes active. No service is reached: sign-in succeeds at once as a local player
// (PlayGamesLocalUser); reported scores and achievement progress are kept for the run and loaded
// back from there; saved games are kept in files (FileSavedGameClient); the leaderboard and
// achievement UIs show nothing. Every call answers before it returns.
using System;
using System.Collections.Generic;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
	public class PlayGamesPlatform : ISocialPlatform
	{
		private static PlayGamesPlatform _instance;

		private readonly PlayGamesLocalUser _localUser;
		private readonly ISavedGameClient _savedGameClient;
		private bool _isAuthenticated;

		// Each leaderboard keeps the local player's best score.
		private readonly Dictionary<string, long> _bestScores = new Dictionary<string, long>();
		private readonly Dictionary<string, double> _achievementPercents = new Dictionary<string, double>();
		private readonly Dictionary<string, int> _achievementSteps = new Dictionary<string, int>();

		private PlayGamesPlatform()
		{
			_localUser = new PlayGamesLocalUser(this);
			_savedGameClient = new FileSavedGameClient(this);
		}

		public static bool DebugLogEnabled { get; set; }

		public static PlayGamesPlatform Instance
		{
			get
			{
				if (_instance == null)
				{
					InitializeInstance(new PlayGamesClientConfiguration.Builder().Build());
				}
				return _instance;
			}
		}

		/// <summary>
		/// The first call makes the instance; later calls keep it.
		/// </summary>
		public static void InitializeInstance(PlayGamesClientConfiguration configuration)
		{
			if (_instance == null)
			{
				_instance = new PlayGamesPlatform();
			}
		}

		public static PlayGamesPlatform Activate()
		{
			Social.Active = Instance;
			return Instance;
		}

		public ILocalUser localUser
		{
			get { return _localUser; }
		}

		public ISavedGameClient SavedGame
		{
			get { return _savedGameClient; }
		}

		internal bool IsAuthenticated()
		{
			return _isAuthenticated;
		}

		public void Authenticate(Action<bool> callback)
		{
			_isAuthenticated = true;
			_Log("Signed in as " + _localUser.userName);
			if (callback != null)
			{
				callback(true);
			}
		}

		public void SignOut()
		{
			_isAuthenticated = false;
			_Log("Signed out");
		}

		/// <summary>
		/// Only the local player is known; other ids give no profile.
		/// </summary>
		public void LoadUsers(string[] userIds, Action<IUserProfile[]> callback)
		{
			var profiles = new List<IUserProfile>();
			foreach (var userId in userIds)
			{
				if (_isAuthenticated && userId == _localUser.id)
				{
					profiles.Add(_localUser);
				}
			}
			callback(profiles.ToArray());
		}

		public void ShowLeaderboardUI()
		{
			_Log("ShowLeaderboardUI");
		}

		public void ShowLeaderboardUI(string leaderboardId, LeaderboardTimeSpan span, Action<UIStatus> callback)
		{
			_Log(string.Format("ShowLeaderboardUI {0} {1}", leaderboardId, span));
			if (callback != null)
			{
				callback(_isAuthenticated ? UIStatus.Valid : UIStatus.NotAuthorized);
			}
		}

		public void ShowAchievementsUI()
		{
			_Log("ShowAchievementsUI");
		}

		/// <summary>
		/// A leaderboard keeps the higher of the reported and the kept score.
		/// </summary>
		public void ReportScore(long score, string board, Action<bool> callback)
		{
			if (_isAuthenticated == false)
			{
				callback(false);
				return;
			}

			long bestScore;
			if (_bestScores.TryGetValue(board, out bestScore) == false || score > bestScore)
			{
				_bestScores[board] = score;
			}
			_Log(string.Format("ReportScore {0} {1}", board, score));
			callback(true);
		}

		/// <summary>
		/// The local player is the only one on every board, at rank 1, whatever the collection or
		/// time span. A board with no score, or no signed-in player, answers null.
		/// </summary>
		public void LoadScores(string leaderboardId, LeaderboardStart start, int rowCount, LeaderboardCollection collection, LeaderboardTimeSpan timeSpan, Action<LeaderboardScoreData> callback)
		{
			long bestScore;
			if (_isAuthenticated == false || _bestScores.TryGetValue(leaderboardId, out bestScore) == false)
			{
				callback(null);
				return;
			}

			var playerScore = new PlayGamesScore(bestScore, _localUser.id, 1);
			callback(new LeaderboardScoreData(new IScore[] { playerScore }, playerScore));
		}

		/// <summary>
		/// The board's scores, as the other LoadScores gives them; none when it gives null.
		/// </summary>
		public void LoadScores(string leaderboardID, Action<IScore[]> callback)
		{
			LoadScores(leaderboardID, LeaderboardStart.PlayerCentered, 1, LeaderboardCollection.Public, LeaderboardTimeSpan.AllTime, scoreData =>
			{
				callback(scoreData == null ? new IScore[0] : scoreData.Scores);
			});
		}

		/// <summary>
		/// An achievement keeps the highest progress reported; 100 percent completes it.
		/// </summary>
		public void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			if (_isAuthenticated == false)
			{
				callback(false);
				return;
			}

			double percent;
			if (_achievementPercents.TryGetValue(achievementID, out percent) == false || progress > percent)
			{
				_achievementPercents[achievementID] = progress;
			}
			_Log(string.Format("ReportProgress {0} {1}", achievementID, progress));
			callback(true);
		}

		/// <summary>
		/// Steps are added up and kept. The number of steps an incremental achievement needs is set
		/// in the game's service settings, which the stand-in has not got, so steps complete nothing.
		/// </summary>
		public void IncrementAchievement(string achievementID, int steps, Action<bool> callback)
		{
			if (_isAuthenticated == false)
			{
				if (callback != null)
				{
					callback(false);
				}
				return;
			}

			int currentSteps;
			_achievementSteps.TryGetValue(achievementID, out currentSteps);
			_achievementSteps[achievementID] = currentSteps + steps;
			_Log(string.Format("IncrementAchievement {0} +{1} = {2}", achievementID, steps, currentSteps + steps));
			if (callback != null)
			{
				callback(true);
			}
		}

		/// <summary>
		/// Answers with each achievement that has had progress reported.
		/// </summary>
		public void LoadAchievements(Action<IAchievement[]> callback)
		{
			var achievements = new List<IAchievement>();
			foreach (var each in _achievementPercents)
			{
				achievements.Add(new PlayGamesAchievement(this, each.Key) { percentCompleted = each.Value });
			}
			callback(achievements.ToArray());
		}

		private void _Log(string message)
		{
			if (DebugLogEnabled)
			{
				Debug.Log("[Play Games stand-in] " + message);
			}
		}
	}
}
