// Stand-in for the PlayFab client SDK's error report (PlayFab.PlayFabError, PlayFabErrorCode), as the stand-in's error callbacks pass it.
using System.Collections.Generic;

namespace PlayFab
{
    public enum PlayFabErrorCode
    {
        Success,
        Unknown,
        AccountAlreadyLinked,
        DeviceAlreadyLinked,
        LinkedAccountAlreadyClaimed,
        LinkedDeviceAlreadyClaimed,
        /// <summary>A call that needs a logged-in player came before any login.</summary>
        NotLoggedIn,
        /// <summary>No player matches the id or login, and the call may not create one.</summary>
        AccountNotFound,
        /// <summary>Not signed in to the service: Google and Game Center never are here; Facebook when the token is of no signed-in user.</summary>
        NotSignedIn,
        InvalidParams,
        ItemNotFound,
        CloudScriptNotFound,
        /// <summary>The receipt is not of a paid purchase: no purchase is ever paid here.</summary>
        ReceiptNotPaid,
        /// <summary>The stand-in's title data file could not be read.</summary>
        TitleDataNotFound
    }

    public class PlayFabError
    {
        public PlayFabErrorCode Error;
        public string ErrorMessage;
        public Dictionary<string, List<string>> ErrorDetails;

        public PlayFabError(PlayFabErrorCode error, string errorMessage)
        {
            Error = error;
            ErrorMessage = errorMessage;
        }
    }
}
