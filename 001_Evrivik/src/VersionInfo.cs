/*
 * Holds one side of the title-data sync as a file-to-version map and a file-to-packet-count map,
 * plus the key under which the server's version list is stored. TitleDataManager compares a local
 * and a server instance to choose downloads.
 */
using Evrivik.RCTM.Social;
using System.Collections.Generic;

public class VersionInfo
{
	public List<string> VersionInfoKey = new List<string>();

	public Dictionary<string, float> FileVersions = new Dictionary<string, float>();
	public Dictionary<string, int> FilePackets = new Dictionary<string, int>();

	public VersionInfo()
	{
		VersionInfoKey.Add(TitleDataManager.prefix + VersionInfoSaveData.SAVE_PATH);
	}

	public void Add(string filename, float version, int packets)
	{
		FileVersions[filename] = version;
		FilePackets[filename] = packets;
	}

	public void CompileLoadedData(VersionInfoSaveData versionInfoSaveData)
	{
		if (versionInfoSaveData != null)
		{
			for (int i = 0; i < versionInfoSaveData.fileNames.Count; ++i)
			{
				Add(versionInfoSaveData.fileNames[i], versionInfoSaveData.versions[i], versionInfoSaveData.packets[i]);
			}
		}
	}

	public bool ShouldBeReplaced(string filename, float version)
	{
		float fileVersion;
		// True when the file is missing or older; local 1.2 vs 1.5 gives true, equal versions give
		// false.
		return !FileVersions.TryGetValue(filename, out fileVersion) || (fileVersion < version);
	}
}
