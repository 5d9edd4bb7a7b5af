// Stand-in for Google Play Games (GooglePlayGames.PlayGamesPlatform): the platform activates, but the player is never signed in here, so sign-in answers false.
using System;
using GooglePlayGames.BasicApi;

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        private static PlayGamesPlatform instance;

        public static bool DebugLogEnabled;

        public static PlayGamesPlatform Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new PlayGamesPlatform();
                }
                return instance;
            }
        }

        /// <summary>
        /// Ignores the configuration in this stub; the plugin builds its instance from it.
        /// </summary>
        public static void InitializeInstance(PlayGamesClientConfiguration configuration)
        {
        }

        /// <summary>
        /// Only returns the instance here; the plugin also sets it as Social.Active.
        /// </summary>
        public static PlayGamesPlatform Activate()
        {
            return Instance;
        }

        public void Authenticate(Action<bool> callback, bool silent)
        {
            if (callback != null)
            {
                callback(false);
            }
        }

        public bool IsAuthenticated()
        {
            return false;
        }

        public void SignOut()
        {
        }

        public string GetUserId()
        {
            return null;
        }

        public string GetUserDisplayName()
        {
            return null;
        }

        public string GetServerAuthCode()
        {
            return null;
        }
    }
}
