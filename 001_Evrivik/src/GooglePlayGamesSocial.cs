using GooglePlayGames;
using GooglePlayGames.BasicApi;
using UnityEngine;

/// <summary>
/// Signs in through Google Play Games and reports the result through onSignInCompleted.
/// </summary>
public class GooglePlayGamesSocial : SocialNetworks
{
    public GooglePlayGamesSocial()
    {
    }

    /// <summary>
    /// Initialize the sign in provider
    /// </summary>
    public override void Init()
    {
        // Requests an ID token and a server auth code so that GetServerOAuthCode can return a code
        // for backend sign-in.
        var config = new PlayGamesClientConfiguration.Builder()
            .RequestIdToken()
            .RequestServerAuthCode(false)
            .Build();
        PlayGamesPlatform.InitializeInstance(config);

        // Activate the Google Play Games platform
        PlayGamesPlatform.DebugLogEnabled = true;
        PlayGamesPlatform.Activate();
        
        // Connect initializes the platform again with a configuration that requests the same
        // token and auth code.
        Connect();
    }

    /// <summary>
    /// Connect to the sign in provider
    /// </summary>
    private void Connect()
    {
        #region ScreenConfigOrientation
        // Orientation is set before authentication, so the sign-in UI appears in landscape.
        Screen.orientation = ScreenOrientation.LandscapeLeft;
        #endregion

        var config = new PlayGamesClientConfiguration.Builder()
            .RequestIdToken()
            .RequestServerAuthCode(false)
            .Build();
        PlayGamesPlatform.DebugLogEnabled = true;
        PlayGamesPlatform.InitializeInstance(config);
        PlayGamesPlatform.Activate();
        // Passing false makes this an interactive sign-in rather than a silent one.
        PlayGamesPlatform.Instance.Authenticate(SignInCallback, false);
    }

    public override bool IsAuthenticated()
    {
        return PlayGamesPlatform.Instance.IsAuthenticated();
    }

    public override void SignOut()
    {
        PlayGamesPlatform.Instance.SignOut();
    }

    /// <summary>
    /// Gets the user id from the sign in provider
    /// </summary>
    /// <returns>User Id Messagem</returns>
    public override string GetUserId()
    {
        return PlayGamesPlatform.Instance.GetUserId();
    }

    /// <summary>
    /// Gets the user name from the sign in provider
    /// </summary>
    /// <returns>User User Name Message</returns>
    public override string GetUserName()
    {
        return PlayGamesPlatform.Instance.GetUserDisplayName();
    }

    /// <summary>
    /// Get server OAuth code
    /// </summary>
    /// <returns>Auth Code</returns>
    public override string GetServerOAuthCode()
    {
        return PlayGamesPlatform.Instance.GetServerAuthCode();
    }

    /// <summary>
    /// Callback that receives the auth result
    /// </summary>
    /// <param name="success">If is success or not</param>
    private void SignInCallback(bool success)
    {
        if (onSignInCompleted != null)
            onSignInCompleted(success);
    }
}
