// Stands in for Google Play Games 0.9.x's ISavedGameMetadata: what is known of an open saved game.
using System;

namespace GooglePlayGames.BasicApi.SavedGame
{
	public interface ISavedGameMetadata
	{
		TimeSpan TotalTimePlayed { get; }
	}
}
