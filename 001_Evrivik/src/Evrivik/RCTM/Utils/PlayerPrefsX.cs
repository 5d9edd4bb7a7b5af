using System;
using System.Globalization;
using UnityEngine;

namespace Evrivik.RCTM.Utils
{
	/// <summary>
	/// PlayerPrefs for bools and dates, and strings (empty when none is stored).
	/// </summary>
	public static class PlayerPrefsX
	{
		public static bool GetBool(string key, bool defaultValue = false)
		{
			return PlayerPrefs.HasKey(key) ? PlayerPrefs.GetInt(key) != 0 : defaultValue;
		}

		public static void SetBool(string key, bool value)
		{
			PlayerPrefs.SetInt(key, value ? 1 : 0);
		}

		public static string GetString(string key)
		{
			return PlayerPrefs.GetString(key, string.Empty);
		}

		public static void SetString(string key, string value)
		{
			PlayerPrefs.SetString(key, value);
		}

		/// <summary>
		/// The date stored under key, or null when none is stored.
		/// </summary>
		public static DateTime? GetDate(string key)
		{
			return PlayerPrefs.GetString(key, string.Empty).String2DateTime();
		}

		public static void SetDate(string key, DateTime value)
		{
			PlayerPrefs.SetString(key, value.ToString("o", CultureInfo.InvariantCulture));
		}
	}
}
