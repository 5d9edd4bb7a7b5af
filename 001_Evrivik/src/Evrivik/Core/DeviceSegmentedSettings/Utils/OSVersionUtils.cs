/*
 * Parses an OS description string by regex into an Android API level or an iOS major version enum,
 * returning Unknown when the platform word or a number is missing.
 */
using System.Text.RegularExpressions;
using UnityEngine;

namespace Evrivik.Core.DeviceSegmentedSettings.Utils
{
    public static class OSVersionUtils
    {
        public static AndroidAPIVersion GetAndroidOSVersion(string systemOsString)
        {
            if (!systemOsString.Contains("Android"))
            {
                return AndroidAPIVersion.Unknown;
            }

            // "API-28" yields 28, which is cast straight to the enum; the cast succeeds even for
            // numbers with no named member.
            var OSVersionMatch = Regex.Match(systemOsString, "(?<=API-)([0-9]*)");

            int OSVersionInt;
            if (!int.TryParse(OSVersionMatch.Value, out OSVersionInt))
            {
                return AndroidAPIVersion.Unknown;
            }

            return (AndroidAPIVersion)OSVersionInt;
        }

        public static DeviceSegmentedSettings.iOSVersion GetiOSVersion(string systemOsString)
        {
            if (!systemOsString.Contains("iOS"))
            {
                return iOSVersion.Unknown;
            }

            // The lazy .+? takes the first character after "iOS " and [0-9]* the digits that
            // follow: "iOS 12.1" gives "12" and "iOS 9.3" gives "9".
            var OSVersionMatch = Regex.Match(systemOsString, "(?<=iOS\\s).+?([0-9]*)");

            int OSVersionInt;
            if (!int.TryParse(OSVersionMatch.Value, out OSVersionInt))
            {
                return iOSVersion.Unknown;
            }

            return (DeviceSegmentedSettings.iOSVersion)OSVersionInt;
        }
    }
}
