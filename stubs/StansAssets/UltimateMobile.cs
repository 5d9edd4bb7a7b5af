// Stand-in for Stan's Assets' Ultimate Mobile (UM_*): no game service player is signed in, no gallery can be written and nothing is shared.
using System;
using SA.Common.Pattern;
using UnityEngine;

public class UM_Player
{
    public string PlayerId;
    public string Name;
}

public class UM_GameServiceManager : Singleton<UM_GameServiceManager>
{
    /// <summary>Null: no player is signed in to the game service here.</summary>
    public UM_Player Player
    {
        get { return null; }
    }
}

public class UM_ImageSaveResult
{
    public readonly bool IsSucceeded;

    public UM_ImageSaveResult(bool isSucceeded)
    {
        IsSucceeded = isSucceeded;
    }
}

public class UM_Camera : Singleton<UM_Camera>
{
    public Action<UM_ImageSaveResult> OnImageSaved;

    /// <summary>There is no device gallery here: the save reports failed.</summary>
    public void SaveImageToGalalry(Texture2D image)
    {
        if (OnImageSaved != null)
        {
            OnImageSaved(new UM_ImageSaveResult(false));
        }
    }
}

public static class UM_ShareUtility
{
    /// <summary>Nothing is posted from this machine: the share does nothing.</summary>
    public static void FacebookShare(string caption, Texture2D image)
    {
    }
}
