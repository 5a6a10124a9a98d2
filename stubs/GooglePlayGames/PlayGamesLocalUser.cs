// Stands in for Google Play Games 0.9.x's PlayGamesLocalUser, the player that Social.localUser
// gives while PlayGamesPlatform is active. Signing in always succeeds, as one local player with a
// fixed id and name; it stays signed in until PlayGamesPlatform.SignOut.
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
	public class PlayGamesLocalUser : ILocalUser
	{
		internal const string LocalPlayerId = "local_player";
		internal const string LocalPlayerName = "Local Player";

		private readonly PlayGamesPlatform _platform;
		private Texture2D _image;

		internal PlayGamesLocalUser(PlayGamesPlatform platform)
		{
			_platform = platform;
		}

		public void Authenticate(Action<bool> callback)
		{
			_platform.Authenticate(callback);
		}

		public bool authenticated
		{
			get { return _platform.IsAuthenticated(); }
		}

		public string id
		{
			get { return authenticated ? LocalPlayerId : string.Empty; }
		}

		public string userName
		{
			get { return authenticated ? LocalPlayerName : string.Empty; }
		}

		/// <summary>
		/// The local player has no avatar: a signed-in player shows a blank placeholder image.
		/// </summary>
		public Texture2D image
		{
			get
			{
				if (authenticated == false)
				{
					return null;
				}
				if (_image == null)
				{
					_image = new Texture2D(96, 96);
				}
				return _image;
			}
		}
	}
}
