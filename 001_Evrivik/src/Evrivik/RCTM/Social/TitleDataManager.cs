/*
 * Fetches the game's title data from PlayFab when the game starts: it checks the client version,
 * then brings server-hosted database files up to date on disk. LoadMinVersion reads the minimum
 * client version, the online database version and a seasonal value in one request. If the client
 * version passes, it calls LoadVersioningInfo. That method compares the saved per-file versions
 * with the server's list and passes any outdated packet keys to ClientGetTitleData, which merges
 * and saves them and then stores the server list as the new local one. OnlineDatabaseVersion and
 * serverFileVersions are filled by earlier steps and read by later ones, so the calls only work in
 * this order; any request error or empty result closes the game with a localized message.
 */
using PlayFab;
using PlayFab.ClientModels;
using System;
using System.Collections.Generic;
using UnityEngine;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Debugging;
using Evrivik.RCTM.Data;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.Utils;
using Evrivik.RCTM.Events;

namespace Evrivik.RCTM.Social
{
	/// <summary>
	/// Created lazily on first access; the state that the chained PlayFab callbacks share lives on
	/// this one instance.
	/// </summary>
	public class TitleDataManager
	{
		private static TitleDataManager instance;
		public static TitleDataManager Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new TitleDataManager();
				}
				return instance;
			}
		}

		/// <summary>
		/// Prepended to every title-data key built here and in VersionInfo, so changing it renames
		/// all of those keys together.
		/// </summary>
		public static readonly string prefix = string.Empty;
		private static readonly string androidMinVersionKey = "androidMinVersion";
		private static readonly string iosMinVersionKey = "iosMinVersion";
		private static readonly string databaseVersionKey = "DatabaseVersion";
		private static readonly string seasonalKey = "Seasonal";

		/// <summary>
		/// Set only when LoadMinVersion finds a non-empty database version; while it is null,
		/// LoadVersioningInfo skips the download entirely.
		/// </summary>
		private Version OnlineDatabaseVersion;

		private VersionInfo localFileVersions = new VersionInfo();
		private VersionInfo serverFileVersions = new VersionInfo();
		private VersionInfoSaveData localFileVersionsSaveData = new VersionInfoSaveData();

		public string SeasonalValue = string.Empty;

		private string GetMinVersionKey()
		{
			// Only the iOS player reads the iOS key; every other platform, the editor included,
			// reads the Android key.
			return Application.platform == RuntimePlatform.IPhonePlayer ? prefix + iosMinVersionKey : prefix + androidMinVersionKey;
		}

		private string GetDatabaseVersionKey()
		{
			return prefix + databaseVersionKey;
		}

		private string GetSeasonalKey()
		{
			return prefix + seasonalKey;
		}

		/// <summary>
		/// All three keys are fetched in a single GetTitleData call by LoadMinVersion.
		/// </summary>
		private List<string> GetInformationKeys()
		{
			return new List<string>()
			{
				GetMinVersionKey(),
				GetDatabaseVersionKey(),
				GetSeasonalKey()
			};
		}

		public void LoadMinVersion(Action successCallback = null)
		{
			GetTitleDataRequest request = new GetTitleDataRequest
			{
				Keys = GetInformationKeys(),
			};

			PlayFabClientAPI.GetTitleData(request,
				(result) =>
				{
					// A null or empty result is treated as a failure and closes the game instead
					// of continuing.
					if ((result.Data != null) && (result.Data.Count > 0))
					{
						string seasonalValue;
						if (result.Data.TryGetValue(GetSeasonalKey(), out seasonalValue))
						{
							SeasonalValue = seasonalValue;
						}

						string databaseVersionMinString;
						// System.Version parses strings such as "3.4" or "3.4.1"; an empty value
						// leaves OnlineDatabaseVersion unchanged.
						if (result.Data.TryGetValue(GetDatabaseVersionKey(), out databaseVersionMinString)
							&& (databaseVersionMinString != null && databaseVersionMinString.Length > 0))
						{
							OnlineDatabaseVersion = new Version(databaseVersionMinString);
						}

						// If the version check fails, the popup is shown and successCallback is
						// never invoked, so loading stops here.
						if (GameVersionUtils.IsCurrentVersionValid(result.Data[GetMinVersionKey()]))
						{
							LoadVersioningInfo(successCallback);
						}
						else
						{
							// display pop up
							GameVersionUtils.ShowVersionImcompatibilityPopup("popup__min_version__title", "popup__min_version__message", "TitleDataMager::LoadMinVersion");
						}
					}
					else
					{
						SystemManager.Instance.CloseGame(Localization.Instance.GetLocalizedString("error_title_data_problem"), "TitleDataManager:LoadMinVersion");
					}
				},
				(error) =>
				{
					Log("Got error getting Version info: " + error.ErrorMessage);
					SocialPlatformsUtil.displayPlayfabErrorMessage(error);
					SystemManager.Instance.CloseGame(Localization.Instance.GetLocalizedString("error_title_data_problem"), "TitleDataManager:LoadMinVersion");
				}
			);
		}

		public void LoadVersioningInfo(Action successCallback = null)
		{
			Events.EventSystem.Dispatch<LoadingEvents>(LoadingEvents.GameAssetsDownloading, null);

			GameDataManager.LoadServerDbVersionLocal();

			// Falls back to the embedded database without downloading; for example, embedded 3.x
			// with online 4.0 differs in Major, so the callback runs at once.
			if (Settings.Instance.UserSettingsData.ShouldUseDbFromServer() == false
				|| OnlineDatabaseVersion == null
				|| OnlineDatabaseVersion.Major != GameDataManager.EmbeddedDatabaseVersion.Major) // The Major must match the client side Major, otherwise user has to update
			{
				successCallback?.Invoke();
				return;
			}

			// Downloads only when no server version was saved yet or the online one is newer, e.g.
			// saved 3.2 and online 3.4 give CompareTo > 0.
			if (GameDataManager.ServerDbVersionLocal == null ||
				OnlineDatabaseVersion.CompareTo(GameDataManager.ServerDbVersionLocal) > 0)
			{
				// The online version is recorded only once files are current, so a failed download
				// keeps the old stored version and the comparison above still triggers on a later
				// call.
				Action onDataCurrent = () =>
				{
					GameDataManager.SetServerDbVersionLocal(OnlineDatabaseVersion);
					successCallback?.Invoke();
				};

				// Load locally saved TitleData Version info
				localFileVersionsSaveData.Load();
				// fileNames and versions are parallel lists read at the same index; packet counts
				// are stored as 1 because only the version is used when comparing local entries.
				for (int i = 0; i < localFileVersionsSaveData.fileNames.Count; ++i)
				{
					localFileVersions.Add(localFileVersionsSaveData.fileNames[i], localFileVersionsSaveData.versions[i], 1);
				}

				// get current server version info
				GetTitleDataRequest request = new GetTitleDataRequest
				{
					Keys = localFileVersions.VersionInfoKey,
				};

				PlayFabClientAPI.GetTitleData(request,
					(result) =>
					{
						string titleDataValueFromKey;
						// Index 0 is the single key that VersionInfo's constructor adds.
						if (result.Data.TryGetValue(localFileVersions.VersionInfoKey[0], out titleDataValueFromKey))
						{
							try
							{
								// setup serverFileVersions
								VersionInfoSaveData versionInfoSaveData = new VersionInfoSaveData();
								JsonUtility.FromJsonOverwrite(titleDataValueFromKey, versionInfoSaveData);
								serverFileVersions.CompileLoadedData(versionInfoSaveData);

								// download all files (including packets) that are defined in serverFileVersions than need to be updated from localFileVersions.
								List<string> fileNamesToDownloadFromTitleData = new List<string>();
								foreach (KeyValuePair<string, float> serverEntry in serverFileVersions.FileVersions)
								{
									// A file listed on the server is fetched as numbered packets:
									// local 1.2 vs server 1.5 with 3 packets queues "name0",
									// "name1", "name2".
									if (localFileVersions.ShouldBeReplaced(serverEntry.Key, serverEntry.Value))
									{
										for (int i = 0; i < serverFileVersions.FilePackets[serverEntry.Key]; ++i)
										{
											fileNamesToDownloadFromTitleData.Add(serverEntry.Key + i);
										}
									}
								}

								if (fileNamesToDownloadFromTitleData.Count > 0)
								{
									// download info from titleData
									ClientGetTitleData(fileNamesToDownloadFromTitleData, onDataCurrent);
								}
								else
								{
									// everything is up to date, call success callback
									onDataCurrent();
								}
							}
							catch (Exception e)
							{
								SystemManager.Instance.CloseGame(Localization.Instance.GetLocalizedString("error_title_data_problem"), "TitleDataManager:LoadVersioningInfo:" + e.GetType());
							}
						}
						else
						{
							SystemManager.Instance.CloseGame(Localization.Instance.GetLocalizedString("error_title_data_problem"), "TitleDataManager:LoadVersioningInfo");
						}
					},
					(error) =>
					{
						Log("Got error getting Version info: " + error.ErrorMessage);
						SocialPlatformsUtil.displayPlayfabErrorMessage(error);
						SystemManager.Instance.CloseGame(Localization.Instance.GetLocalizedString("error_title_data_problem"), "TitleDataManager:LoadVersioningInfo");
					}
				);
			}
			else
			{
				successCallback?.Invoke();
			}
		}

		public void ClientGetTitleData(List<string> keys, Action successCallback = null)
		{
			GetTitleDataRequest request = new GetTitleDataRequest
			{
				Keys = keys,
			};

			PlayFabClientAPI.GetTitleData(request,
				(result) =>
				{
					try
					{
						Log("Got the following titleData:");
						// serverFileVersions must already be filled by LoadVersioningInfo, because
						// its packet counts are passed to the merge.
						SocialPlatformsUtil.MergeDownloadedPackets(result.Data, SaveToDisk, serverFileVersions.FilePackets, false);
						// Local versions are replaced and saved only after the merge succeeds, so
						// an exception in the merge leaves the saved version list as it was.
						localFileVersions = serverFileVersions;
						localFileVersionsSaveData.Save(localFileVersions);

						if (successCallback != null)
						{
							successCallback();
						}
					}
					catch (Exception e)
					{
						SystemManager.Instance.CloseGame(Localization.Instance.GetLocalizedString("error_title_data_problem"), "TitleDataManager:ClientGetTitleData:" + e.GetType());
					}
				},
				(error) =>
				{
					Log("Got error getting titleData: " + error.ErrorMessage);
					SocialPlatformsUtil.displayPlayfabErrorMessage(error);
					SystemManager.Instance.CloseGame(Localization.Instance.GetLocalizedString("error_title_data_problem"), "TitleDataManager:ClientGetTitleData");
				}
			);
		}

		/// <summary>
		/// Adapts GameDataManager.Save's (value, key) argument order to the (key, value) callback
		/// used by the merge.
		/// </summary>
		void SaveToDisk(string key, string value)
		{
			GameDataManager.Save(value, key, true);
		}

		void Log(System.Object message)
		{
		}
	}
}
