// Stand-in for Stan's Assets' Facebook wrapper (SPFacebook, FB_*): signs in the Facebook user of this data folder (an id made once and kept in persistentDataPath/facebook.json, beside the back end's files), checks no token, and signs out on Logout.
using System;
using System.IO;
using System.Text.Json;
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

/// <summary>The signed-in user's profile: the first name kept with the id; the picture is a blank placeholder.</summary>
public class FB_UserInfo
{
    public string FirstName;
    public Action<FB_UserInfo> OnProfileImageLoaded;
    private Texture2D profileImage;

    public void LoadProfileImage(FB_ProfileImageSize size)
    {
        profileImage = new Texture2D(50, 50);
        if (OnProfileImageLoaded != null)
        {
            OnProfileImageLoaded(this);
        }
    }

    /// <summary>Null until LoadProfileImage has run.</summary>
    public Texture2D GetProfileImage(FB_ProfileImageSize size = FB_ProfileImageSize.normal)
    {
        return profileImage;
    }
}

/// <summary>The graph API: a request succeeds while a user is signed in (the stand-in answers no fields).</summary>
public class FB_GraphApi
{
    public void API(string query, FB_HttpMethod method, Action<FB_Result> callback)
    {
        if (callback != null)
        {
            callback(new FB_Result(SPFacebook.Instance.IsLoggedIn));
        }
    }
}

/// <summary>
/// This data folder's Facebook user: persistentDataPath/facebook.json holds its id, first name and whether it is
/// signed in. The id and name are made at the first login and kept; a logout keeps them for the next login.
/// </summary>
public class SPFacebook : Singleton<SPFacebook>
{
    public static Action OnInitCompleteAction;
    public static Action<FB_Result> OnAuthCompleteAction;
    public static Action<FB_Result> OnUserDataRequestCompleteAction;

    private readonly FB_GraphApi api = new FB_GraphApi();
    private FB_UserInfo user;

    private class UserFile
    {
        public string Id;
        public string FirstName;
        public bool LoggedIn;
    }

    private static string FilePath
    {
        get { return Path.Combine(Application.persistentDataPath, "facebook.json"); }
    }

    private static UserFile Load()
    {
        return File.Exists(FilePath) ? JsonSerializer.Deserialize<UserFile>(File.ReadAllText(FilePath), new JsonSerializerOptions { IncludeFields = true }) : null;
    }

    private static void Save(UserFile file)
    {
        Directory.CreateDirectory(Application.persistentDataPath);
        File.WriteAllText(FilePath, JsonSerializer.Serialize(file, new JsonSerializerOptions { IncludeFields = true }));
    }

    /// <summary>The signed-in user's file; null when nobody is signed in.</summary>
    private static UserFile SignedIn()
    {
        UserFile file = Load();
        return file != null && file.LoggedIn ? file : null;
    }

    public bool IsInited { get; private set; }

    public bool IsLoggedIn
    {
        get { return SignedIn() != null; }
    }

    /// <summary>The stand-in's token is the user's id itself; nothing checks it.</summary>
    public string AccessToken
    {
        get { return UserId; }
    }

    public string UserId
    {
        get
        {
            UserFile file = SignedIn();
            return file != null ? file.Id : null;
        }
    }

    /// <summary>Set by LoadUserData while signed in; null before it and after a logout.</summary>
    public FB_UserInfo userInfo
    {
        get { return IsLoggedIn ? user : null; }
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

    /// <summary>Signs in this data folder's user, made on the first login (a 15-digit id, as Facebook's are).</summary>
    public void Login()
    {
        UserFile file = Load();
        if (file == null)
        {
            var random = new System.Random();
            string id = random.Next(100000, 999999).ToString() + random.Next(100000000, 999999999).ToString();
            file = new UserFile { Id = id, FirstName = "Player " + id.Substring(id.Length - 4) };
        }
        file.LoggedIn = true;
        Save(file);
        if (OnAuthCompleteAction != null)
        {
            OnAuthCompleteAction(new FB_LoginResult(true, false));
        }
    }

    public void Logout()
    {
        UserFile file = Load();
        if (file != null)
        {
            file.LoggedIn = false;
            Save(file);
        }
        user = null;
    }

    public void LoadUserData()
    {
        UserFile file = SignedIn();
        if (file != null)
        {
            user = new FB_UserInfo { FirstName = file.FirstName };
        }
        if (OnUserDataRequestCompleteAction != null)
        {
            OnUserDataRequestCompleteAction(new FB_Result(file != null));
        }
    }

    /// <summary>
    /// Facebook's side of a token, for the back-end stand-in: the id and first name of the user that the token
    /// (the user's id) names, when that user is signed in here; null otherwise.
    /// </summary>
    internal static string[] UserOfToken(string accessToken)
    {
        UserFile file = SignedIn();
        return file != null && accessToken == file.Id ? new[] { file.Id, file.FirstName } : null;
    }
}
