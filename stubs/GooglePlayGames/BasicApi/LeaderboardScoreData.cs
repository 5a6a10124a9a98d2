// Stands in for Google Play Games 0.9.x's LeaderboardScoreData: the scores that
// PlayGamesPlatform.LoadScores answers with, and the signed-in player's own one.
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames.BasicApi
{
	public class LeaderboardScoreData
	{
		internal LeaderboardScoreData(IScore[] scores, IScore playerScore)
		{
			Scores = scores;
			PlayerScore = playerScore;
		}

		public IScore[] Scores { get; private set; }

		public IScore PlayerScore { get; private set; }
	}
}
