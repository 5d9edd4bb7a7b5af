using System;
using System.Globalization;

/// <summary>
/// Dates in the save files: written as round-trip strings, read back as nullable dates.
/// </summary>
public static class JsonUtilityX
{
	public static string DateTime2String(this DateTime? dateTime)
	{
		return dateTime.HasValue ? dateTime.Value.ToString("o", CultureInfo.InvariantCulture) : null;
	}

	public static DateTime? String2DateTime(this string value)
	{
		DateTime result;
		if (!string.IsNullOrEmpty(value)
			&& DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out result))
		{
			return result;
		}
		return null;
	}
}
