// Stand-in for the PlayFab client SDK's settings (PlayFab.PlayFabSettings).
namespace PlayFab
{
    public static class PlayFabSettings
    {
        /// <summary>Sent with the logins; the local stand-in serves one title whatever it says.</summary>
        public static string TitleId = string.Empty;
    }
}
