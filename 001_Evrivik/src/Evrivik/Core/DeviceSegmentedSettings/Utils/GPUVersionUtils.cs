/*
 * Turns a graphics device name string into a GPU enum value for Android or iOS. Each public method
 * first sorts the name into a vendor family by substring. It then pulls the model out with a regex
 * and maps that text to an enum member through a switch. An unrecognised family yields the
 * platform's Unknown value. A known family with an unlisted or unparsable model yields that
 * family's own unknown member.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Evrivik.Core.DeviceSegmentedSettings.Utils
{
    public static class GPUVersionUtils
    {
        /// <summary>
        /// These vendor families only choose which model parser runs; they are never returned
        /// outside this class.
        /// </summary>
        private enum IOSGPUType
        {
            ASeries,
            PowerVR,
            Unknown
        }

        private enum AndroidGPUType
        {
            Adreno,
            Mali,
            Unknown
        }

        private static Dictionary<string, int> aSeriesVersionsForDeviceIDs;

        public static AndroidGPUVersion GetAndroidGPUVersion(string graphicsDeviceName)
        {
            switch (GetAndroidGPUType(graphicsDeviceName))
            {
                case AndroidGPUType.Adreno:
                    return GetAdrenoVersionForDeviceName(graphicsDeviceName);
                case AndroidGPUType.Mali:
                    return GetMaliVersionForDeviceName(graphicsDeviceName);
                default:
                    return AndroidGPUVersion.Unknown;
            }
        }

        public static iOSGPUVersion GetIOSGPUVersion(string graphicsDeviceName)
        {
            switch (GetIOSGPUType(graphicsDeviceName))
            {
                case IOSGPUType.ASeries:
                    return GetASeriesVersionForDeviceName(graphicsDeviceName);
                case IOSGPUType.PowerVR:
                    return GetPowerVRVersionForDeviceName(graphicsDeviceName);
                default:
                    return iOSGPUVersion.Unknown;
            }
        }

        /// <summary>
        /// Substring tests are case-sensitive and Adreno is tested before Mali; the name must not
        /// be null.
        /// </summary>
        private static AndroidGPUType GetAndroidGPUType(string graphicsDeviceName)
        {
            if (graphicsDeviceName.Contains("Adreno"))
            {
                return AndroidGPUType.Adreno;
            }
            else if (graphicsDeviceName.Contains("Mali"))
            {
                return AndroidGPUType.Mali;
            }

            return AndroidGPUType.Unknown;
        }

        private static AndroidGPUVersion GetAdrenoVersionForDeviceName(string graphicsDeviceName)
        {
            // The lookbehind requires the exact text "Adreno (TM) " before the digits: "Adreno
            // (TM) 630" gives "630", then 630, then Adreno630. Without that prefix the match is
            // empty, TryParse fails and the result is UnknownAdreno.
            var adrenoVersionMatch = Regex.Match(graphicsDeviceName, "(?<=Adreno\\s\\(TM\\)\\s)([0-9]*)");
            int adrenoVersion;
            if (!int.TryParse(adrenoVersionMatch.Value, out adrenoVersion))
            {
                return AndroidGPUVersion.UnknownAdreno;
            }

            return GetAdrenoVersion(adrenoVersion);
        }

        /// <summary>
        /// Only the listed model numbers map to members; any other parsed number, such as 618,
        /// becomes UnknownAdreno.
        /// </summary>
        private static AndroidGPUVersion GetAdrenoVersion(int adrenoGPUVersion)
        {
            switch (adrenoGPUVersion)
            {
                case 640:
                    return AndroidGPUVersion.Adreno640;
                case 630:
                    return AndroidGPUVersion.Adreno630;
                case 613:
                    return AndroidGPUVersion.Adreno613;
                case 540:
                    return AndroidGPUVersion.Adreno540;
                case 530:
                    return AndroidGPUVersion.Adreno530;
                case 512:
                    return AndroidGPUVersion.Adreno512;
                case 510:
                    return AndroidGPUVersion.Adreno510;
                case 509:
                    return AndroidGPUVersion.Adreno509;
                case 508:
                    return AndroidGPUVersion.Adreno508;
                case 506:
                    return AndroidGPUVersion.Adreno506;
                case 505:
                    return AndroidGPUVersion.Adreno505;
                case 430:
                    return AndroidGPUVersion.Adreno430;
                case 420:
                    return AndroidGPUVersion.Adreno420;
                case 418:
                    return AndroidGPUVersion.Adreno418;
                case 405:
                    return AndroidGPUVersion.Adreno405;
                case 330:
                    return AndroidGPUVersion.Adreno330;
                case 320:
                    return AndroidGPUVersion.Adreno320;
                default:
                    return AndroidGPUVersion.UnknownAdreno;
            }
        }

        private static AndroidGPUVersion GetMaliVersionForDeviceName(string graphicsDeviceName)
        {
            // Takes any one character after "Mali-" and then digits: "Mali-G76 MP10" gives "G76"
            // and "Mali-T880" gives "T880". Without "Mali-" the value is empty, which falls to
            // UnknownMali.
            var maliVersionMatch = Regex.Match(graphicsDeviceName, "(?<=Mali-)(.[0-9]*)");
            return GetMaliVersion(maliVersionMatch.Value);
        }

        /// <summary>
        /// Matching is by exact string, so a model such as "G52" maps to UnknownMali.
        /// </summary>
        private static AndroidGPUVersion GetMaliVersion(string maliGPUVersion)
        {
            switch (maliGPUVersion)
            {
                case "G76":
                    return AndroidGPUVersion.MaliG76;
                case "G72":
                    return AndroidGPUVersion.MaliG72;
                case "G71":
                    return AndroidGPUVersion.MaliG71;
                case "G51":
                    return AndroidGPUVersion.MaliG51;
                case "T880":
                    return AndroidGPUVersion.MaliT880;
                case "T860":
                    return AndroidGPUVersion.MaliT860;
                case "T830":
                    return AndroidGPUVersion.MaliT830;
                case "T760":
                    return AndroidGPUVersion.MaliT760;
                case "T628":
                    return AndroidGPUVersion.MaliT628;
                default:
                    return AndroidGPUVersion.UnknownMali;
            }
        }

        /// <summary>
        /// PowerVR is tested first. The second test accepts any name containing an uppercase A
        /// anywhere, so a name with both goes to PowerVR.
        /// </summary>
        private static IOSGPUType GetIOSGPUType(string graphicsDeviceName)
        {
            if (graphicsDeviceName.Contains("PowerVR"))
            {
                return IOSGPUType.PowerVR;
            }
            else if (graphicsDeviceName.Contains("A"))
            {
                return IOSGPUType.ASeries;
            }

            return IOSGPUType.Unknown;
        }

        private static iOSGPUVersion GetPowerVRVersionForDeviceName(string graphicsDeviceName)
        {
            return iOSGPUVersion.UnknownPowerVRSeries;
        }

        private static iOSGPUVersion GetASeriesVersionForDeviceName(string graphicsDeviceName)
        {
            // Takes one character after "Apple " and then digits: "Apple A12 GPU" gives "A12", and
            // "Apple A10X" gives "A10" because X is not a digit. A name that passed the A test but
            // lacks "Apple " gives an empty value.
            var chipeversionMatch = Regex.Match(graphicsDeviceName, "(?<=Apple\\s)(.[0-9]*)");
            return GetASeriesVersion(chipeversionMatch.Value);
        }

        /// <summary>
        /// Only A7 through A12 map to members; any other text, such as "A13" or an empty string,
        /// becomes UnknownASeries.
        /// </summary>
        private static iOSGPUVersion GetASeriesVersion(string aSeriesVersion)
        {
            switch (aSeriesVersion)
            {
                case "A7":
                    return iOSGPUVersion.A7;
                case "A8":
                    return iOSGPUVersion.A8;
                case "A9":
                    return iOSGPUVersion.A9;
                case "A10":
                    return iOSGPUVersion.A10;
                case "A11":
                    return iOSGPUVersion.A11;
                case "A12":
                    return iOSGPUVersion.A12;
                default:
                    return iOSGPUVersion.UnknownASeries;
            }
        }
    }
}
