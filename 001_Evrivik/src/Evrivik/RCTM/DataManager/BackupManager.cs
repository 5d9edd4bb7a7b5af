using Evrivik.RCTM.Debugging;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Evrivik.RCTM.Achievements;
using Evrivik.RCTM.Scenario;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.Player;

namespace Evrivik.RCTM.DataManager
{
	/// <summary>
	/// Keeps a copy of save files under the persistent data folder and copies them back when a load
	/// fails. All state is static and is recomputed on each public call.
	/// </summary>
	public class BackupManager
	{
		private static readonly string BACKUP_FOLDER_PATH = "BackupFolder";
		private static readonly string COASTER_FILE_MARKER = "BYO"; //all the coasters have this word in the filename

		private static string backupPath;
		private static string backupScenarioPath;
		private static string backupWaterParkPath;


		/// <summary>
		/// Recomputes the backup folder paths and creates any missing folders. A failure to create
		/// a folder is only logged, so later copies into it fail one file at a time.
		/// </summary>
		private static void StartBackupManager ()
		{
			backupPath = Path.Combine (Application.persistentDataPath, BACKUP_FOLDER_PATH);

			// With no current scenario name, backupScenarioPath keeps its value from an earlier
			// call, or stays null if it was never set.
			if (!string.IsNullOrEmpty (ScenarioManager.Instance.GetCurrentScenarioIdentificationName ()))
			{
				backupScenarioPath = Path.Combine (backupPath, ScenarioManager.Instance.GetCurrentScenarioIdentificationName ());
			}

			backupWaterParkPath = Path.Combine (backupPath, SaveManager.WATER_PARK_SAVE_FOLDER_PATH);

			var path = backupPath;
			if (!Directory.Exists (path)) //create backup folder
			{
				try
				{
					Directory.CreateDirectory (path);
				}
				catch
				{
					DebugTools.LogError ("BackupManager - Failed to create backup folder! No backups will be allowed.");
				}
			}

			if (!Directory.Exists (backupWaterParkPath)) //create water park backup folder
			{
				try
				{
					Directory.CreateDirectory (backupWaterParkPath);
				}
				catch
				{
					DebugTools.LogError ("BackupManager - Failed to create water park backup folder! No backups will be allowed.");
				}
			}

			if (!string.IsNullOrEmpty (backupScenarioPath))
			{
				if (!Directory.Exists (backupScenarioPath)) //create scenario park backup folder
				{
					try
					{
						Directory.CreateDirectory (backupScenarioPath);
					}
					catch
					{
						DebugTools.LogError ("BackupManager - Failed to create scenario park backup folder! No backups will be allowed.");
					}
				}
			}
		}

		//copies the input save's path as a backup
		public static void BackupGameSave (string savePath)
		{
			StartBackupManager ();

			var saveFiles = new List<FileInfo> ();

			//get all the coasters!
			if (SystemManager.IsPlayingScenario ())
			{
				// GetFiles throws if this subfolder does not exist, so a scenario with no saved
				// folder of its own makes the whole backup call fail.
				string coastersPath = Path.Combine (savePath, ScenarioManager.Instance.GetCurrentScenarioIdentificationName ());
				DirectoryInfo saveDirectory = new DirectoryInfo (coastersPath);
				FileInfo[] savedFiles = saveDirectory.GetFiles ();
				if (savedFiles != null)
				{
					for (int i = 0; i < savedFiles.Length; i++)
					{
						saveFiles.Add (savedFiles [i]);
					}
				}
			}
			else if (SystemManager.IsPlayingWaterPark ())
			{
				string coastersPath = Path.Combine (savePath, SaveManager.WATER_PARK_SAVE_FOLDER_PATH);
				DirectoryInfo saveDirectory = new DirectoryInfo (coastersPath);
				FileInfo[] savedFiles = saveDirectory.GetFiles ();
				if (savedFiles != null)
				{
					for (int i = 0; i < savedFiles.Length; i++)
					{
						saveFiles.Add (savedFiles [i]);
					}
				}
			}

			//get all the saved files
			DirectoryInfo newSaveFile = new DirectoryInfo (savePath);
			FileInfo[] files = newSaveFile.GetFiles ();
			if (files != null)
			{
				for (int i = 0; i < files.Length; i++)
				{
					if (SystemManager.IsPlayingScenario ())
					{
						// In a scenario or water park, only root files that start with BYO_ID and
						// are not mode-specific are taken from the root. Mode-specific files come
						// from the subfolder above.
						if (!SaveManager.IsScenarioSpecific (files [i].Name.GetHashCode ()) && files [i].Name.IndexOf (SaveManager.BYO_ID) == 0)
						{
							saveFiles.Add (files [i]);
						}
					}
					else if (SystemManager.IsPlayingWaterPark ())
					{
						if (!SaveManager.IsWaterParkSpecific (files [i].Name.GetHashCode ()) && files [i].Name.IndexOf (SaveManager.BYO_ID) == 0)
						{
							saveFiles.Add (files [i]);
						}
					}
					else
					{
						// Outside both modes, every file in the root save folder is backed up.
						saveFiles.Add (files [i]);
					}
				}
			}

			//Copy them over
			for (int i = 0; i < saveFiles.Count; i++)
			{
				try
				{
					if (SystemManager.IsPlayingScenario ())
					{
						// A file goes to the mode subfolder when it is mode-specific or does not
						// start with BYO_ID. Shared coaster files stay in the root so that every
						// mode can restore them.
						if (SaveManager.IsScenarioSpecific (saveFiles [i].Name.GetHashCode ()) || saveFiles [i].Name.IndexOf (SaveManager.BYO_ID) != 0)
						{
							// If backupScenarioPath is null here, Path.Combine throws, and the
							// catch logs the file as failed.
							saveFiles [i].CopyTo (Path.Combine (backupScenarioPath, saveFiles [i].Name), true);
						}
						else
						{
							saveFiles [i].CopyTo (Path.Combine (backupPath, saveFiles [i].Name), true); //all coasters go in the root folder
						}
					}
					else if (SystemManager.IsPlayingWaterPark ())
					{
						if (SaveManager.IsWaterParkSpecific (saveFiles [i].Name.GetHashCode ()) || saveFiles [i].Name.IndexOf (SaveManager.BYO_ID) != 0)
						{
							saveFiles [i].CopyTo (Path.Combine (backupWaterParkPath, saveFiles [i].Name), true);
						}
						else
						{
							saveFiles [i].CopyTo (Path.Combine (backupPath, saveFiles [i].Name), true); //all coasters go in the root folder
						}
					}
					else
					{
						saveFiles [i].CopyTo (Path.Combine (backupPath, saveFiles [i].Name), true);
					}
				}
				catch
				{
					DebugTools.LogError ("BackupManager - Failed to copy file to backup folder: " + saveFiles [i].Name);
				}
			}
		}

		/// <summary>
		/// Restores the file behind saveData from the backup and reports whether the requested file
		/// came back. Player basic info is instead rebuilt from live data, and coaster data is
		/// never restored here.
		/// </summary>
		public static bool TryGetContentFromBackup<T, S> (string savePath, S saveData) where S : SaveData<T, S>, new()
		{
			StartBackupManager ();

			//Check if we have the simple park operation methods available.
			if (saveData is ParkSaveData || saveData is WorldSaveData || saveData is ParkExpansionSaveData)
			{
				//Define variables if we detect the simple park operation methods area LOADED.
				bool compileParkLoaded = false, compileWorldLoaded = false, compileParkExpansionManagerLoaded = false;

				//Setup booleans for CopyFileFromBackup
				if (saveData is ParkSaveData)
				{
					//Compile the PARK file.
					compileParkLoaded = true;
				}
				else if (saveData is WorldSaveData)
				{
					//Compile the WORLD file.
					compileWorldLoaded = true;
				}
				else
				{
					//User must be loading the park expansion manager.
					compileParkExpansionManagerLoaded = true;
				}

				//Make Save File Data
				ParkSaveData myParkSaveData = null;
				WorldSaveData myWorldSaveData = null;
				ParkExpansionManagerSaveData myParkExpansionManagerSaveData = null;

				//Make Save FILE Data
				if (compileParkLoaded)
				{
					myParkSaveData = saveData as ParkSaveData;
					myWorldSaveData = new WorldSaveData ();
					myParkExpansionManagerSaveData = new ParkExpansionManagerSaveData ();
				}
				else if (compileWorldLoaded)
				{
					myParkSaveData = new ParkSaveData ();
					myWorldSaveData = saveData as WorldSaveData;
					myParkExpansionManagerSaveData = new ParkExpansionManagerSaveData ();
				}
				else
				{
					//Compile the park expansion manager data here.
					myParkSaveData = new ParkSaveData ();
					myWorldSaveData = new WorldSaveData ();
					// When saveData is a ParkExpansionSaveData and not a
					// ParkExpansionManagerSaveData, this cast gives null, and reading SAVE_PATH
					// below throws.
					myParkExpansionManagerSaveData = saveData as ParkExpansionManagerSaveData;
				}

				bool coaster = false;

				//Copy over the ParkExpansionData first due to it having everything else calculated on loaded.
				if (compileParkExpansionManagerLoaded)
				{
					//Copy other park loaded data to the save.
					CopyFileFromBackup (savePath, myParkExpansionManagerSaveData.SAVE_PATH);
				}

				//Copy over the World Data next.
				bool worldCopied = CopyFileFromBackup (savePath, myWorldSaveData.SAVE_PATH);
				// World and park files are restored whichever type was requested, because they are
				// loaded together.
				bool parkCopied = CopyFileFromBackup (savePath, myParkSaveData.SAVE_PATH);

				//Load the world since we have the save fully loaded here.
				if (worldCopied && compileParkLoaded)
				{
					try
					{
						// The world is reloaded only when the park was requested and the world
						// file was copied. Any exception is swallowed so the restore can still
						// report success.
						ParkManager.currentParkManager.GetWorld().LoadWorld(false);
					}
					catch
					{
						//Do not let exceptions break the save.
					}
				}

				// Coaster files are restored on every park, world or expansion recovery, after the
				// main files.
				CopyAllCoastersFromBackup (savePath);

				//Return Data depending on what was loaded.
				if (compileParkLoaded)
				{
					//Return park data.
					return parkCopied;
				}
				else if (compileWorldLoaded)
				{
					//Return world data.
					return worldCopied;
				}
				else if (compileParkExpansionManagerLoaded)
				{
					//Return park expansion manager data.
					return coaster; // no return for park expansion manager data yet, use nothing.
				}
			}
			//Simple save object overloads END.
			//Complex save object overload BEGIN.

			//Just attempt to load the file that was specified - coasters need to load in their own thing
			else
			{
				if (saveData is PlayerBasicInfoSaveData)
				{
					//Add the compiler here instead of within the save data, don't run into static initializer problems.
					PlayerBasicInfoSaveData playerData = saveData as PlayerBasicInfoSaveData;

					// Rebuilt from live singletons instead of the backup, then force-saved. It
					// always reports true.
					playerData.playerLevel = Account.Instance.PlayerLevel;
					playerData.VIP = Account.Instance.VIP;
					playerData.coinsUL = Wallet.Instance.SoftCurrency;
					playerData.ticketsUL = Wallet.Instance.HardCurrency;
					playerData.parkValueUL = Evrivik.RCTM.AI.SimulationManager.Instance.ParkValue;
					foreach (KeyValuePair<MiniGamesManager.MiniGameType, MiniGamesManager.MiniGameData> kvp in MiniGamesManager.Instance.MiniGameDataPerType)
					{
						// Scores are appended, so a reused playerData object collects duplicate
						// entries.
						playerData.miniGamesScore.Add (kvp.Value.currentHighScore);
					}

					//Force save all of this data.
					SaveManager.ForceSave<T, S> (saveData);

					//Successful save return statement.
					return true;
				}
				else if (saveData is CoasterSaveData)
				{
					// Coasters are restored in bulk by CopyAllCoastersFromBackup, not one at a
					// time.
					return false;
				}
				else
				{
					//Attempt to copy the complex save object.
					return CopyFileFromBackup (savePath, saveData.SAVE_PATH);
				}
			}

			//Default Statement - No filepath found on the save data.
			return false;
		}

		/// <summary>
		/// Picks the backup subfolder the same way BackupGameSave chose it, then overwrites the
		/// live file. It returns false on any failure, including a null backupFilePath when no
		/// scenario folder is known.
		/// </summary>
		private static bool CopyFileFromBackup (string savePath, string fileName)
		{
			string backupFilePath = null;
			// Scenario save files go to the scenario folder even outside a scenario.
			if ((SystemManager.IsPlayingScenario() && SaveManager.IsScenarioSpecific (fileName.GetHashCode ())) || SaveManager.IsScenarioSaveFile (fileName.GetHashCode ()))
			{
				if (!string.IsNullOrEmpty (backupScenarioPath))
				{
					backupFilePath = Path.Combine (backupScenarioPath, fileName);
				}
			}
			else if (SystemManager.IsPlayingWaterPark () && SaveManager.IsWaterParkSpecific (fileName.GetHashCode ()))
			{
				backupFilePath = Path.Combine (backupWaterParkPath, fileName);
			}
			else
			{
				backupFilePath = Path.Combine (backupPath, fileName);
			}
			string newFilePath = Path.Combine (savePath, fileName);

			try
			{
				File.Copy (backupFilePath, newFilePath, true);

				return true;
			}
			catch
			{
				DebugTools.LogError ("BackupManager - Failed to copy file backup file back to saves: " + fileName);

				return false;
			}
		}

		private static void CopyAllCoastersFromBackup (string savePath)
		{
			string coastersPath = null;
			if (SystemManager.IsPlayingScenario ())
			{
				coastersPath = backupScenarioPath;
			}
			else if (SystemManager.IsPlayingWaterPark ())
			{
				coastersPath = backupWaterParkPath;
			}
			else
			{
				coastersPath = backupPath;
			}
			DirectoryInfo savedCoasterDirectory = new DirectoryInfo (coastersPath);
			// GetFiles throws if the folder is missing or the path is null. Only the caller's
			// state decides which of these applies.
			FileInfo[] savedFiles = savedCoasterDirectory.GetFiles ();

			if (savedFiles != null && savedFiles.Length > 0)
			{
				int length = savedFiles.Length;
				for (int i = 0; i < length; i++)
				{
					FileInfo coasterFile = savedFiles [i];
					// Only names containing "BYO" are restored. In a scenario or water park this
					// reads the mode subfolder, but BackupGameSave put the shared coasters in the
					// root.
					if (coasterFile.Name.Contains (COASTER_FILE_MARKER))
					{
						string filepath = Path.Combine (savePath, coasterFile.Name);
						try
						{
							coasterFile.CopyTo (filepath, true);
						}
						catch
						{
							DebugTools.LogError ("BackupGameSave failed to recover backup for " + coasterFile.Name);

							//Attempt to delete the file so it doesn't corrupt the coaster to corrupted to load.
							if (File.Exists (filepath))
							{
								try
								{
									// A partly written coaster file is removed so that it is not
									// loaded in a broken state.
									File.Delete (filepath);
								}
								catch
								{
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns paths relative to backupPath, as "folder\file", for every file in each backup
		/// subfolder. It needs backupPath to be set first by an earlier StartBackupManager call.
		/// </summary>
		public static List<string> GetScenarioSaveFiles (bool includeWaterParkFiles)
		{
			DirectoryInfo backupFolder = new DirectoryInfo (backupPath);
			DirectoryInfo[] scenarioBackupFolders = backupFolder.GetDirectories ();
			List<string> scenarioFilePaths = new List<string> ();
			if (scenarioBackupFolders != null && scenarioBackupFolders.Length > 0)
			{
				int folderListLength = scenarioBackupFolders.Length;
				for (int i = 0; i < folderListLength; i++)
				{
					// This is a substring match, so any folder name that contains the water park
					// folder name is also skipped.
					if (!includeWaterParkFiles && scenarioBackupFolders [i].Name.Contains (SaveManager.WATER_PARK_SAVE_FOLDER_PATH))
					{
						continue;
					}

					FileInfo[] fileInfos = scenarioBackupFolders [i].GetFiles ();

					if (fileInfos != null && fileInfos.Length > 0)
					{
						foreach (FileInfo fileInfo in fileInfos)
						{
							scenarioFilePaths.Add (Path.Combine (scenarioBackupFolders [i].Name, fileInfo.Name));
						}
					}
				}
			}
			return scenarioFilePaths;
		}

		public static void DeleteScenarioSaveFilesBackup (bool includeWaterParkFiles)
		{
			StartBackupManager ();
			List<string> scenarioFilePaths = GetScenarioSaveFiles (includeWaterParkFiles);

			for (int i = scenarioFilePaths.Count - 1; i >= 0; --i)
			{
				string returnFilepath = Path.Combine (backupPath, scenarioFilePaths [i]);
				// An exception here stops the remaining deletions and reaches the caller.
				File.Delete (returnFilepath);
			}
		}
	}
}
