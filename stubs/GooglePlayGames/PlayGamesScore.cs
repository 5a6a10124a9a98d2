// Stands in for Google Play Games 0.9.x's PlayGamesScore: one score kept on a leaderboard.
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
	public class PlayGamesScore : IScore
	{
		internal PlayGamesScore(long value, string userID, int rank)
		{
			this.value = value;
			this.userID = userID;
			this.rank = rank;
		}

		public long value { get; private set; }

		public string userID { get; private set; }

		public int rank { get; private set; }
	}
}
