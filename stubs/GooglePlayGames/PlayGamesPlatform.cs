// Stand-in for the Google Play Games plugin (GooglePlayGames, GooglePlayGames.BasicApi): configuration and activation
// only; there is no Google sign-in here.
namespace GooglePlayGames.BasicApi
{
    public class PlayGamesClientConfiguration
    {
        public class Builder
        {
            public Builder AddOauthScope(string scope) => this;
            public Builder RequestServerAuthCode(bool forceRefresh) => this;
            public PlayGamesClientConfiguration Build() => new PlayGamesClientConfiguration();
        }
    }
}

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        public static bool DebugLogEnabled;
        public static void InitializeInstance(BasicApi.PlayGamesClientConfiguration configuration) { }
        public static void Activate() { if (DebugLogEnabled) UnityEngine.Debug.Log("PlayGamesPlatform: activated (no Google sign-in available)"); }
    }
}
