// Stand-in for the PlayFab client SDK's settings (PlayFab.PlayFabSettings), plus where the local back-end stand-in keeps its state.
namespace PlayFab
{
    public static class PlayFabSettings
    {
        /// <summary>Sent with the logins; the local stand-in serves one title whatever it says.</summary>
        public static string TitleId = string.Empty;

        /// <summary>
        /// Folder of the stand-in's stored players and logins. Null or empty means
        /// Path.Combine(Application.persistentDataPath, "backend").
        /// </summary>
        public static string StoreFolder;
    }
}
