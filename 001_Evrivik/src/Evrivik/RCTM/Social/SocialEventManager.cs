using Evrivik.RCTM.Events;

namespace Evrivik.RCTM.Social
{
    /// <summary>
    /// Static hub for social events. Subscribers attach to the public delegate fields; each
    /// Dispatch method invokes one field and does nothing when it has no subscribers.
    /// </summary>
    public class SocialEventManager
    {
        // player save game was loaded and parsed
        public static System.Action<bool> OnPlayerSaveGameLoaded;
        // facebook social network authentication change handler
        public static System.Action<bool> OnFacebookAuthenticated;
        // user initiated a facebook status change
        public static System.Action<bool> OnFacebookStatusChangeInitiated;
        // playfab authentication response handler
        public static System.Action<bool> OnPlayfabAuthenticated;
        // gaminc center authentication change handler
        public static System.Action<bool> OnGamingCenterAuthenticated;
        // handler that is called when friend list was successfuly downloaded and cached
        public static System.Action OnFriendsRetrieved;
        // handler that is called when leaderboard was successfuly downloaded and cached
        public static System.Action OnLeaderboardRetrieved;
        // handler that is called when user social network data was successfuly downloaded and cached
        public static System.Action<FriendInfo> OnUserDataRetrieved;
        // handler that is called when user public profile picture is successfuly downloaded
        public static System.Action<UnityEngine.Texture2D> OnPlayerProfilePictureLoaded;
        /// <summary>
        /// Carries a statistic name rather than player data, so subscribers must look the data up
        /// by that name.
        /// </summary>
        public static System.Action<string> OnLeaderboardCurrentPlayerDataRetrieved;

        public static void DispatchPlayerSaveGameLoaded(bool success)
        {
            // The loading event is sent before the save game subscribers run, and it is sent even
            // when success is false.
            EventSystem.Dispatch<LoadingEvents>(LoadingEvents.PreparingParkHub);
            // The null check is needed because invoking a delegate field with no subscribers would
            // throw.
            if (OnPlayerSaveGameLoaded != null)
                OnPlayerSaveGameLoaded.Invoke(success);
        }

        public static void DispatchFacebookAuthenticated(bool success)
        {
            if (OnFacebookAuthenticated != null)
                OnFacebookAuthenticated.Invoke(success);
        }

        public static void DispatchPlayfabAuthenticated(bool success)
        {
            if (OnPlayfabAuthenticated != null)
                OnPlayfabAuthenticated.Invoke(success);
        }

        public static void DispatchGamingCenterAuthenticated(bool success)
        {
            if (OnGamingCenterAuthenticated != null)
                OnGamingCenterAuthenticated.Invoke(success);
        }

        public static void DispatchFriendsRetrieved()
        {
            if (OnFriendsRetrieved != null)
                OnFriendsRetrieved.Invoke();
        }

        public static void DispatchOnLeaderboardRetrieved()
        {
            if (OnLeaderboardRetrieved != null)
                OnLeaderboardRetrieved.Invoke();
        }

        public static void DispatchUserDataRetrieved(FriendInfo friendInfo)
        {
            if (OnUserDataRetrieved != null)
                OnUserDataRetrieved.Invoke(friendInfo);
        }

        public static void DispatchOnLeaderboardCurrentPlayerDataRetrieved(string statisticName)
        {
            if (OnLeaderboardCurrentPlayerDataRetrieved != null)
                OnLeaderboardCurrentPlayerDataRetrieved.Invoke(statisticName);
        }

        /// <summary>
        /// The argument is true when the user starts a status change.
        /// </summary>
        public static void DispatchFacebookStatusChangeInitiated(bool started)
        {
            if (OnFacebookStatusChangeInitiated != null)
                OnFacebookStatusChangeInitiated(started);
        }

        /// <summary>
        /// Despite the method name, this fires the profile picture event.
        /// </summary>
        public static void DispatchPlayerProfileLoaded(UnityEngine.Texture2D profilePicture)
        {
            if (OnPlayerProfilePictureLoaded != null)
                OnPlayerProfilePictureLoaded(profilePicture);
        }
    }
}
