/*
 * Stores downloaded file versions and packet counts as JSON under the "VersionInfo" key through
 * GameDataManager. Save rebuilds the three lists from a VersionInfo's dictionaries and then writes
 * them; Load overwrites the public fields from the stored JSON when there is any.
 */
using System.Collections.Generic;
using Evrivik.RCTM.Social;
using UnityEngine;

// Used to persist the downloaded file versions
public class VersionInfoSaveData
{
    public List<string> fileNames = new List<string>();
    public List<float> versions = new List<float>();
    public List<int> packets = new List<int>();  

    public static string SAVE_PATH
    {
        get
        {
            return "VersionInfo";
        }
    }

    public void Load()
    {
        string data = GameDataManager.Load(SAVE_PATH);
        // An empty result leaves the lists as they were.
        if (data.Length>0)
        {
            JsonUtility.FromJsonOverwrite(data, this);
        }
    }

    public void Save(VersionInfo versionInfo)
    {
        // fileNames, versions and packets are parallel lists that pair up by index.
        fileNames.Clear();
        versions.Clear();
        packets.Clear();

        int count = 0;
        var iterator = versionInfo.FileVersions.GetEnumerator();
        while (iterator.MoveNext())
        {
            fileNames.Add(iterator.Current.Key);
            versions.Add(iterator.Current.Value);
            // The packet count is looked up under the same file name, so FilePackets needs an
            // entry for every key in FileVersions.
            packets.Add(versionInfo.FilePackets[iterator.Current.Key]);
            count++;
        }

        GameDataManager.Save(JsonUtility.ToJson(this), SAVE_PATH, false);
    }

}
