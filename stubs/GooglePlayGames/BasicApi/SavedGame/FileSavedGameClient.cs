// Stand-in for the saved-game client that Google Play Games 0.9.x hands out: instead of the cloud,
// each saved game keeps its bytes in a file under Application.persistentDataPath, with its total
// played time and description in a ".meta" file beside it. Every call needs a signed-in player and
// calls back before it returns.
using System;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace GooglePlayGames.BasicApi.SavedGame
{
	internal class FileSavedGameClient : ISavedGameClient
	{
		private readonly PlayGamesPlatform _platform;

		internal FileSavedGameClient(PlayGamesPlatform platform)
		{
			_platform = platform;
		}

		private class Metadata : ISavedGameMetadata
		{
			public string Filename;
			public TimeSpan PlayedTime;
			public string Description;

			public TimeSpan TotalTimePlayed
			{
				get { return PlayedTime; }
			}
		}

		private static string _GetDataPath(string filename)
		{
			return Path.Combine(Application.persistentDataPath, "GooglePlayGames", "SavedGames", filename);
		}

		/// <summary>
		/// There is one copy of each saved game, so no conflict arises to resolve.
		/// </summary>
		public void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
		{
			if (_platform.localUser.authenticated == false)
			{
				callback(SavedGameRequestStatus.AuthenticationError, null);
				return;
			}

			var metadata = new Metadata { Filename = filename, PlayedTime = TimeSpan.Zero, Description = string.Empty };
			string metaPath = _GetDataPath(filename) + ".meta";
			if (File.Exists(metaPath))
			{
				string[] lines = File.ReadAllLines(metaPath);
				metadata.PlayedTime = TimeSpan.FromTicks(long.Parse(lines[0], CultureInfo.InvariantCulture));
				metadata.Description = lines.Length > 1 ? lines[1] : string.Empty;
			}
			callback(SavedGameRequestStatus.Success, metadata);
		}

		/// <summary>
		/// A saved game that was never committed reads as no bytes.
		/// </summary>
		public void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback)
		{
			if (_platform.localUser.authenticated == false)
			{
				completedCallback(SavedGameRequestStatus.AuthenticationError, null);
				return;
			}

			string dataPath = _GetDataPath(((Metadata)metadata).Filename);
			completedCallback(SavedGameRequestStatus.Success, File.Exists(dataPath) ? File.ReadAllBytes(dataPath) : new byte[0]);
		}

		public void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
		{
			if (_platform.localUser.authenticated == false)
			{
				callback(SavedGameRequestStatus.AuthenticationError, null);
				return;
			}

			var opened = (Metadata)metadata;
			var committed = new Metadata
			{
				Filename = opened.Filename,
				PlayedTime = updateForMetadata.UpdatedPlayedTime ?? opened.PlayedTime,
				Description = updateForMetadata.UpdatedDescription ?? opened.Description,
			};

			string dataPath = _GetDataPath(committed.Filename);
			Directory.CreateDirectory(Path.GetDirectoryName(dataPath));
			File.WriteAllBytes(dataPath, updatedBinaryData);
			File.WriteAllLines(dataPath + ".meta", new[] { committed.PlayedTime.Ticks.ToString(CultureInfo.InvariantCulture), committed.Description });
			callback(SavedGameRequestStatus.Success, committed);
		}
	}
}
