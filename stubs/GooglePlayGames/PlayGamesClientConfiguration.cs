// Stand-in for Google Play Games' GooglePlayGames.BasicApi configuration types
// (PlayGamesClientConfiguration and its Builder, DataSource).
namespace GooglePlayGames.BasicApi
{
	public enum DataSource
	{
		ReadCacheOrNetwork,
	}

	public class PlayGamesClientConfiguration
	{
		internal bool SavedGamesEnabled { get; private set; }

		PlayGamesClientConfiguration(bool savedGamesEnabled)
		{
			SavedGamesEnabled = savedGamesEnabled;
		}

		public class Builder
		{
			bool savedGames;

			public Builder EnableSavedGames()
			{
				savedGames = true;
				return this;
			}

			public PlayGamesClientConfiguration Build()
			{
				return new PlayGamesClientConfiguration(savedGames);
			}
		}
	}
}
