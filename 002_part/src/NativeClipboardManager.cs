/*
 * Bridges clipboard access to a Java class in the Android build: Start hands it the current
 * activity, then the static methods forward calls to it.
 */
using UnityEngine;

public class NativeClipboardManager : MonoBehaviour
{
    /// <summary>
    /// Assigned only in Start, so the static methods need Start to have run first.
    /// </summary>
    static AndroidJavaClass nativeClipboardManagerClass;

    void Start()
	{
        AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
        //Find our class sitting inside the currently built .apk
        nativeClipboardManagerClass = new AndroidJavaClass("nativeclipboard.evrivik.com.nativeclipboardmanager.NativeClipboard");
        //Pass in current activity to our class for future use
        nativeClipboardManagerClass.CallStatic("Init", activity);
    }

    public static void SaveToClipBoard(string str)
    {
        // Skipped in the macOS editor; otherwise the text is sent under the fixed label
        // "FriendCode".
        if (Application.platform != RuntimePlatform.OSXEditor)
            nativeClipboardManagerClass.CallStatic("SaveToClipBoard", "FriendCode", str);
    }

    public static string LoadFromClipBoard()
    {
        var result = nativeClipboardManagerClass.CallStatic<string>("LoadFromClipBoard");
        return result;
    }
}
