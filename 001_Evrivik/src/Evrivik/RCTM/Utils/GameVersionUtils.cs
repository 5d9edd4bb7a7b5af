using System;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.L10N;
using UnityEngine;

namespace Evrivik.RCTM.Utils
{
	/// <summary>
	/// The game version a save was written with, kept in PlayerPrefs, compared with the running
	/// version (Application.version, "major.minor[.build]"; update N is version 1.N).
	/// </summary>
	public static class GameVersionUtils
	{
		private const string SavedGameVersionKey = "SavedGameVersion";

		public static string GetGameVersionValueToSave()
		{
			return Application.version;
		}

		/// <summary>
		/// Records the version of the save just loaded; with no value, the save is now the running
		/// version's.
		/// </summary>
		public static void SetCurrentSaveGameValues(string savedVersion = null)
		{
			PlayerPrefs.SetString(SavedGameVersionKey, savedVersion ?? GetGameVersionValueToSave());
			PlayerPrefs.Save();
		}

		public static bool IsSavedGameFromOlderVersion()
		{
			Version saved = SavedVersion();
			return saved != null && saved.CompareTo(Parse(Application.version)) < 0;
		}

		public static bool IsSavedGameFromNewerMajorVersion()
		{
			Version saved = SavedVersion();
			return saved != null && saved.Major > Parse(Application.version).Major;
		}

		public static bool IsSavedGameFromUpdate23OrOlderVersion()
		{
			return IsSavedGameFromUpdateOrOlder(23);
		}

		public static bool IsSavedGameFromUpdate26OrOlderVersion()
		{
			return IsSavedGameFromUpdateOrOlder(26);
		}

		/// <summary>
		/// A friend's save from a newer major version can't be read by this one.
		/// </summary>
		public static bool IsFriendVersionIncompatible(string friendVersion)
		{
			Version friend = Parse(friendVersion);
			return friend == null || friend.Major > Parse(Application.version).Major;
		}

		public static bool IsCurrentVersionValid(string minVersion)
		{
			Version min = Parse(minVersion);
			return min != null && Parse(Application.version).CompareTo(min) >= 0;
		}

		/// <summary>
		/// The game can't go on with this save or version: the popup's OK closes it.
		/// </summary>
		public static void ShowVersionImcompatibilityPopup(string titleKey, string messageKey, string source)
		{
			Localization localization = Localization.Instance;
			SystemManager.Instance.CloseGame(localization.GetLocalizedString(titleKey) + "\n\n" + localization.GetLocalizedString(messageKey), source);
		}

		private static bool IsSavedGameFromUpdateOrOlder(int update)
		{
			Version saved = SavedVersion();
			return saved != null && (saved.Major < 1 || (saved.Major == 1 && saved.Minor <= update));
		}

		private static Version SavedVersion()
		{
			return PlayerPrefs.HasKey(SavedGameVersionKey) ? Parse(PlayerPrefs.GetString(SavedGameVersionKey)) : null;
		}

		private static Version Parse(string version)
		{
			Version result;
			if (string.IsNullOrEmpty(version))
			{
				return null;
			}
			if (version.IndexOf('.') < 0)
			{
				version += ".0";
			}
			return Version.TryParse(version, out result) ? result : null;
		}
	}
}
