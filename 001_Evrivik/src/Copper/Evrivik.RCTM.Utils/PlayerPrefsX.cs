using System;
using System.Globalization;
using UnityEngine;

namespace Evrivik.RCTM.Utils
{
	/// <summary>
	/// PlayerPrefs for bools and dates, and strings with a default.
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

		public static string GetString(string key, string defaultValue = "")
		{
			return PlayerPrefs.GetString(key, defaultValue);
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
			string value = PlayerPrefs.GetString(key, string.Empty);
			DateTime result;
			if (value.Length > 0
				&& DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out result))
			{
				return result;
			}
			return null;
		}

		public static void SetDate(string key, DateTime value)
		{
			PlayerPrefs.SetString(key, value.ToString("o", CultureInfo.InvariantCulture));
		}
	}
}
