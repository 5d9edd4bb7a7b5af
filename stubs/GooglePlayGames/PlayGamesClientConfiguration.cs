// Stand-in for Google Play Games' client configuration (GooglePlayGames.BasicApi.PlayGamesClientConfiguration and its Builder); nothing reads what it asks for, as nobody signs in here.
namespace GooglePlayGames.BasicApi
{
    public class PlayGamesClientConfiguration
    {
        public class Builder
        {
            public Builder RequestIdToken()
            {
                return this;
            }

            public Builder RequestServerAuthCode(bool forceRefresh)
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
