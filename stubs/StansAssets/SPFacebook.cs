// Stand-in for Stan's Assets' Facebook wrapper (SPFacebook, FB_*): the SDK starts, but the player is never signed in here, so logins and requests answer failed.
using System;
using SA.Common.Pattern;
using UnityEngine;

public enum FB_HttpMethod
{
    GET
}

public enum FB_ProfileImageSize
{
    normal,
    large
}

public class FB_Result
{
    public readonly bool IsSucceeded;

    public FB_Result(bool isSucceeded)
    {
        IsSucceeded = isSucceeded;
    }

    public bool IsFailed
    {
        get { return !IsSucceeded; }
    }
}

public class FB_LoginResult : FB_Result
{
    public readonly bool IsCanceled;

    public FB_LoginResult(bool isSucceeded, bool isCanceled) : base(isSucceeded)
    {
        IsCanceled = isCanceled;
    }
}

/// <summary>The signed-in user's profile; none exists here, as nobody signs in.</summary>
public class FB_UserInfo
{
    public string FirstName;
    public Action<FB_UserInfo> OnProfileImageLoaded;

    /// <summary>No picture can be fetched here: it reports loaded with no image.</summary>
    public void LoadProfileImage(FB_ProfileImageSize size)
    {
        if (OnProfileImageLoaded != null)
        {
            OnProfileImageLoaded(this);
        }
    }

    public Texture2D GetProfileImage(FB_ProfileImageSize size = FB_ProfileImageSize.normal)
    {
        return null;
    }
}

/// <summary>The graph API: every request answers failed, as no user is signed in.</summary>
public class FB_GraphApi
{
    public void API(string query, FB_HttpMethod method, Action<FB_Result> callback)
    {
        if (callback != null)
        {
            callback(new FB_Result(false));
        }
    }
}

public class SPFacebook : Singleton<SPFacebook>
{
    public static Action OnInitCompleteAction;
    public static Action<FB_Result> OnAuthCompleteAction;
    public static Action<FB_Result> OnUserDataRequestCompleteAction;

    private readonly FB_GraphApi api = new FB_GraphApi();

    public bool IsInited { get; private set; }

    public bool IsLoggedIn
    {
        get { return false; }
    }

    public string AccessToken
    {
        get { return null; }
    }

    public string UserId
    {
        get { return null; }
    }

    public FB_UserInfo userInfo
    {
        get { return null; }
    }

    public FB_GraphApi FB
    {
        get { return api; }
    }

    public void Init()
    {
        IsInited = true;
        if (OnInitCompleteAction != null)
        {
            OnInitCompleteAction();
        }
    }

    public void Login()
    {
        if (OnAuthCompleteAction != null)
        {
            OnAuthCompleteAction(new FB_LoginResult(false, false));
        }
    }

    public void Logout()
    {
    }

    public void LoadUserData()
    {
        if (OnUserDataRequestCompleteAction != null)
        {
            OnUserDataRequestCompleteAction(new FB_Result(false));
        }
    }
}
