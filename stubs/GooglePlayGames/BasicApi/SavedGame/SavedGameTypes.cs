// Stands in for the enums of Google Play Games 0.9.x's saved-game API that the project names.
namespace GooglePlayGames.BasicApi.SavedGame
{
	public enum ConflictResolutionStrategy
	{
		UseLongestPlaytime = 0,
	}

	public enum SavedGameRequestStatus
	{
		Success = 1,
		AuthenticationError = -3,
	}
}
