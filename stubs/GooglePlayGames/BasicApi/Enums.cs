// Stands in for the enums of Google Play Games 0.9.x's BasicApi that the project names: where saved
// games are read from, and which leaderboard scores are asked for and how the UI closed.
namespace GooglePlayGames.BasicApi
{
	public enum DataSource
	{
		ReadCacheOrNetwork = 0,
	}

	public enum LeaderboardCollection
	{
		Public = 1,
		Social = 2,
	}

	public enum LeaderboardStart
	{
		PlayerCentered = 2,
	}

	public enum LeaderboardTimeSpan
	{
		Daily = 1,
		Weekly = 2,
		AllTime = 3,
	}

	public enum UIStatus
	{
		Valid = 1,
		NotAuthorized = -3,
	}
}
