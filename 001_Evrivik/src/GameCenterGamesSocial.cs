/*
 * Adapts Google Play Games sign-in to the SocialNetworks interface. Init activates the platform
 * with an ID-token configuration. If the player is not yet signed in, Connect initializes again
 * with a server-auth-code configuration and starts sign-in. The sign-in result is forwarded to
 * onSignInCompleted, and GetServerOAuthCode later reads the auth code.
 */
using UnityEngine;
using GooglePlayGames;
using GooglePlayGames.BasicApi;

public class GameCenterGamesSocial : SocialNetworks
{
    public GameCenterGamesSocial()
    {
    }
    public override void Init()
    {
        PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder()
               .RequestIdToken()
               .Build();
        PlayGamesPlatform.InitializeInstance(config);
        PlayGamesPlatform.DebugLogEnabled = true;
        PlayGamesPlatform.Activate();

        if (!IsAuthenticated())
        {
            Connect();
        }
    }

    void Connect()
    {
        // Forces landscape-left orientation before authenticating.
        Screen.orientation = ScreenOrientation.LandscapeLeft;
        PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder()
                .RequestServerAuthCode(false)
                .Build();
        PlayGamesPlatform.DebugLogEnabled = true;
        PlayGamesPlatform.InitializeInstance(config);
        PlayGamesPlatform.Activate();
        // The false argument requests a non-silent sign-in, and SignInCallback receives the
        // outcome.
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

    public override string GetUserId()
    {
        return PlayGamesPlatform.Instance.GetUserId();
    }

    public override string GetUserName()
    {
        return PlayGamesPlatform.Instance.GetUserDisplayName();
    }

    public override string GetServerOAuthCode()
    {
        return PlayGamesPlatform.Instance.GetServerAuthCode();
    }

    void SignInCallback(bool success)
    {
        // Forwards the result only when a listener is attached.
        if (onSignInCompleted != null)
        {
            onSignInCompleted(success);
        }
    }
}
