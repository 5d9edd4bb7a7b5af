// Stand-in for the Google Play expansion-file (OBB) downloader: looks for the main expansion file in a folder on this machine (persistentDataPath/obb); fetching downloads nothing.
using System.IO;
using UnityEngine;

public static class GooglePlayDownloader
{
    public static string GetExpansionFilePath()
    {
        return Path.Combine(Application.persistentDataPath, "obb");
    }

    // The main file is named main.<version>.<package>.obb; null when there is none.
    public static string GetMainOBBPath(string expansionFilePath)
    {
        if (string.IsNullOrEmpty(expansionFilePath) || !Directory.Exists(expansionFilePath)) return null;
        var found = Directory.GetFiles(expansionFilePath, "main.*." + Application.identifier + ".obb");
        return found.Length > 0 ? found[0] : null;
    }

    public static void FetchOBB() { }
}
