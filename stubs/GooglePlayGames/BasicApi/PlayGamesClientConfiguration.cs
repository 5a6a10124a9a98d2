// Stands in for Google Play Games 0.9.x's PlayGamesClientConfiguration and its Builder: the options
// that PlayGamesPlatform.InitializeInstance is given. The stand-in always keeps saved games and
// needs no Google+ sign-in, so the options change nothing and the configuration holds none.
namespace GooglePlayGames.BasicApi
{
	public struct PlayGamesClientConfiguration
	{
		public class Builder
		{
			public Builder EnableSavedGames()
			{
				return this;
			}

			public Builder RequireGooglePlus()
			{
				return this;
			}

			public PlayGamesClientConfiguration Build()
			{
				return new PlayGamesClientConfiguration();
			}
		}
	}
}
