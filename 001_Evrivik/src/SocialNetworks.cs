/// <summary>
/// Abstract base for a sign-in provider whose subclasses implement startup, authentication checks,
/// user identity, server OAuth code and sign-out, reporting outcomes through two delegate fields.
/// </summary>
public abstract class SocialNetworks {

    public delegate void OnSignInCompleted(bool success);
    /// <summary>
    /// Plain public delegate fields start as null, so whoever invokes them must check for null
    /// first.
    /// </summary>
    public OnSignInCompleted onSignInCompleted;

    public delegate void OnFailedConnection();
    public OnFailedConnection onFailedConnection;

    public abstract void Init();

    public abstract bool IsAuthenticated();

    public abstract string GetUserId();

    public abstract string GetUserName();

    public abstract string GetServerOAuthCode();

    public abstract void SignOut();
}
