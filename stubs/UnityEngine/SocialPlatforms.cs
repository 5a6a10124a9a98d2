// Stand-in for Unity's UnityEngine (5.x), part: Social and UnityEngine.SocialPlatforms. Social forwards to
// Social.Active; by default a local platform whose sign-in succeeds as a local player and which keeps
// scores and achievements in memory (a sign-in stand-in such as GooglePlayGames' sets Active instead).
using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
	/// <summary>
	/// Unity's Social also offers ShowAchievementsUI, CreateLeaderboard, CreateAchievement and
	/// LoadAchievementDescriptions. This stub has none of them.
	/// </summary>
	public static class Social
	{
		private static ISocialPlatform s_Active;

		public static ISocialPlatform Active
		{
			get
			{
				if (s_Active == null)
					s_Active = new Local();
				return s_Active;
			}
			set { s_Active = value; }
		}

		public static ILocalUser localUser { get { return Active.localUser; } }

		public static void LoadUsers(string[] userIDs, Action<IUserProfile[]> callback) { Active.LoadUsers(userIDs, callback); }
		public static void ReportProgress(string achievementID, double progress, Action<bool> callback) { Active.ReportProgress(achievementID, progress, callback); }
		public static void LoadAchievements(Action<IAchievement[]> callback) { Active.LoadAchievements(callback); }
		public static void ReportScore(long score, string board, Action<bool> callback) { Active.ReportScore(score, board, callback); }
		public static void LoadScores(string leaderboardID, Action<IScore[]> callback) { Active.LoadScores(leaderboardID, callback); }
		public static void ShowLeaderboardUI() { Active.ShowLeaderboardUI(); }

		internal static void Internal_Reset()
		{
			s_Active = null;
		}
	}
}

namespace UnityEngine.SocialPlatforms
{
	public enum TimeScope
	{
		Today = 0,
		Week = 1,
		AllTime = 2
	}

	/// <summary>
	/// Unity's ISocialPlatform also declares calls such as ShowAchievementsUI, CreateLeaderboard
	/// and LoadAchievementDescriptions. Only these members exist here.
	/// </summary>
	public interface ISocialPlatform
	{
		ILocalUser localUser { get; }
		void LoadUsers(string[] userIDs, Action<IUserProfile[]> callback);
		void ReportProgress(string achievementID, double progress, Action<bool> callback);
		void LoadAchievements(Action<IAchievement[]> callback);
		void ReportScore(long score, string board, Action<bool> callback);
		void LoadScores(string leaderboardID, Action<IScore[]> callback);
		void ShowLeaderboardUI();
	}

	public interface IUserProfile
	{
		string userName { get; }
		string id { get; }
		Texture2D image { get; }
	}

	/// <summary>
	/// Unity's ILocalUser also has friends, underage and LoadFriends, which this stub lacks.
	/// </summary>
	public interface ILocalUser : IUserProfile
	{
		void Authenticate(Action<bool> callback);
		bool authenticated { get; }
	}

	/// <summary>
	/// Unity's IScore also carries leaderboardID, date, formattedValue and ReportScore. This stub
	/// has only the three values.
	/// </summary>
	public interface IScore
	{
		string userID { get; }
		long value { get; }
		int rank { get; }
	}

	/// <summary>
	/// Unity's IAchievement also has hidden and lastReportedDate, which this stub lacks.
	/// </summary>
	public interface IAchievement
	{
		void ReportProgress(Action<bool> callback);
		string id { get; }
		double percentCompleted { get; set; }
		bool completed { get; }
	}

	/// <summary>The default platform: one local player, scores and achievements in memory, every call answered at once.</summary>
	public class Local : ISocialPlatform
	{
		private sealed class LocalUser : ILocalUser
		{
			public bool Authenticated;

			public string userName { get { return "LocalPlayer"; } }
			public string id { get { return "0"; } }
			public Texture2D image { get { return null; } }
			public bool authenticated { get { return Authenticated; } }

			public void Authenticate(Action<bool> callback)
			{
				Authenticated = true;
				if (callback != null)
					callback(true);
			}
		}

		private sealed class Score : IScore
		{
			public string userID { get; set; }
			public long value { get; set; }
			public int rank { get; set; }
		}

		private sealed class Achievement : IAchievement
		{
			public string id { get; set; }
			public double percentCompleted { get; set; }
			public bool completed { get { return percentCompleted >= 100.0; } }

			public void ReportProgress(Action<bool> callback)
			{
				Social.ReportProgress(id, percentCompleted, callback);
			}
		}

		private readonly LocalUser m_User = new LocalUser();
		private readonly Dictionary<string, List<long>> m_Scores = new Dictionary<string, List<long>>();
		private readonly Dictionary<string, Achievement> m_Achievements = new Dictionary<string, Achievement>();

		public ILocalUser localUser { get { return m_User; } }

		private bool Verify()
		{
			if (m_User.Authenticated)
				return true;
			Debug.LogWarning("Social: the local user must authenticate first.");
			return false;
		}

		/// <summary>Only the local player is known.</summary>
		public void LoadUsers(string[] userIDs, Action<IUserProfile[]> callback)
		{
			List<IUserProfile> users = new List<IUserProfile>();
			if (Verify() && userIDs != null && Array.IndexOf(userIDs, m_User.id) >= 0)
				users.Add(m_User);
			if (callback != null)
				callback(users.ToArray());
		}

		public void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			bool ok = Verify();
			if (ok)
			{
				Achievement achievement;
				if (!m_Achievements.TryGetValue(achievementID, out achievement))
					m_Achievements[achievementID] = achievement = new Achievement { id = achievementID };
				achievement.percentCompleted = Math.Max(achievement.percentCompleted, progress);
			}
			if (callback != null)
				callback(ok);
		}

		public void LoadAchievements(Action<IAchievement[]> callback)
		{
			List<IAchievement> achievements = new List<IAchievement>();
			if (Verify())
			{
				foreach (Achievement achievement in m_Achievements.Values)
					achievements.Add(new Achievement { id = achievement.id, percentCompleted = achievement.percentCompleted });
			}
			if (callback != null)
				callback(achievements.ToArray());
		}

		public void ReportScore(long score, string board, Action<bool> callback)
		{
			bool ok = Verify();
			if (ok)
			{
				List<long> scores;
				if (!m_Scores.TryGetValue(board, out scores))
					m_Scores[board] = scores = new List<long>();
				scores.Add(score);
			}
			if (callback != null)
				callback(ok);
		}

		/// <summary>The local player's best score on the board, ranked 1; none if nothing was reported.</summary>
		public void LoadScores(string leaderboardID, Action<IScore[]> callback)
		{
			List<IScore> result = new List<IScore>();
			List<long> scores;
			if (Verify() && leaderboardID != null && m_Scores.TryGetValue(leaderboardID, out scores) && scores.Count > 0)
			{
				long best = scores[0];
				foreach (long score in scores)
					best = Math.Max(best, score);
				result.Add(new Score { userID = m_User.id, value = best, rank = 1 });
			}
			if (callback != null)
				callback(result.ToArray());
		}

		public void ShowLeaderboardUI()
		{
			Debug.Log("Social.ShowLeaderboardUI: there is no leaderboard UI here.");
		}
	}
}

namespace UnityEngine.SocialPlatforms.GameCenter
{
	public class GameCenterPlatform : Local
	{
		/// <summary>
		/// On iOS, Unity opens the Game Center leaderboard view for the given board and time scope.
		/// This stub only logs the call.
		/// </summary>
		public static void ShowLeaderboardUI(string leaderboardID, TimeScope timeScope)
		{
			Debug.Log("GameCenterPlatform.ShowLeaderboardUI(" + leaderboardID + ", " + timeScope + "): there is no leaderboard UI here.");
		}
	}
}
