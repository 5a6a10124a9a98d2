// Stands in for Google Play Games 0.9.x's SavedGameMetadataUpdate and its Builder: the metadata
// changes that ISavedGameClient.CommitUpdate writes with the data. A value left unset keeps the
// saved game's old one.
using System;

namespace GooglePlayGames.BasicApi.SavedGame
{
	public struct SavedGameMetadataUpdate
	{
		private SavedGameMetadataUpdate(Builder builder)
		{
			UpdatedPlayedTime = builder.UpdatedPlayedTime;
			UpdatedDescription = builder.UpdatedDescription;
		}

		internal TimeSpan? UpdatedPlayedTime { get; private set; }

		internal string UpdatedDescription { get; private set; }

		public struct Builder
		{
			internal TimeSpan? UpdatedPlayedTime { get; private set; }

			internal string UpdatedDescription { get; private set; }

			public Builder WithUpdatedPlayedTime(TimeSpan newPlayedTime)
			{
				UpdatedPlayedTime = newPlayedTime;
				return this;
			}

			public Builder WithUpdatedDescription(string description)
			{
				UpdatedDescription = description;
				return this;
			}

			public SavedGameMetadataUpdate Build()
			{
				return new SavedGameMetadataUpdate(this);
			}
		}
	}
}
