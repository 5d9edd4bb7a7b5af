/*
 * Picks the settings for the running device from a config asset, which is loaded lazily from
 * Resources and cached in a static field shared by every method. GetDeviceSpecificSettings walks
 * the segment definitions in order and takes the first one whose OS, memory and GPU checks all
 * pass. It then looks up settings by that segment's name. Any miss along the way falls back to the
 * default settings. ApplySettings hands a JSON string to the config's FromJSON.
 */
using Evrivik.Core.DeviceSegmentedSettings.Utils;
using Evrivik.RCTM.Debugging;
using UnityEngine;

namespace Evrivik.Core.DeviceSegmentedSettings
{
    public static class SettingsProvider
    {
        /// <summary>
        /// This is a Resources.Load path, so the asset must carry this name, relative to a
        /// Resources folder.
        /// </summary>
        private const string CONFIG_PATH = "SegmentedSettingsConfig";

        private static SegmentedSettingsConfig loadedConfig;

        /// <summary>
        /// Loads the config on first access; while the load leaves the field null, each access
        /// tries again.
        /// </summary>
        private static SegmentedSettingsConfig LoadedConfig
        {
            get
            {
                if (loadedConfig == null)
                {
                    Initialize();
                }

                return loadedConfig;
            }
        }

        /// <summary>
        /// Calling this again reloads from Resources and replaces the cached reference with the
        /// result.
        /// </summary>
        public static void Initialize()
        {
            loadedConfig = Resources.Load<SegmentedSettingsConfig>(CONFIG_PATH);
        }

        public static SegmentSettings GetDefaultSettings()
        {
            return LoadedConfig.DefaultSettings;
        }

        public static SegmentSettings GetDeviceSpecificSettings()
        {
            var segment = GetDeviceSegment();

            if (string.IsNullOrEmpty(segment))
            {
                /// No device specific settings found, return default settings.
                return LoadedConfig.DefaultSettings;
            }

            return GetSettingsForSegment(segment);
        }

        public static void  ApplySettings(string jsonString)
        {
            LoadedConfig.FromJSON(jsonString);
        }

        /// <summary>
        /// Definitions are tried in list order and the first match wins, so an earlier, broader
        /// segment hides any later one it overlaps; no match yields an empty name.
        /// </summary>
        private static string GetDeviceSegment()
        {
            LogSignificantDeviceSpecs();

            foreach (var definition in LoadedConfig.SegmentDefinitions)
            {
                if (IsCurrentDeviceInSegement(definition))
                {
                    return definition.Name;
                }
            }

            return string.Empty;
        }

        private static void LogSignificantDeviceSpecs()
        {
        }

        /// <summary>
        /// The checks run OS, then memory, then GPU, and the first one that fails rejects the
        /// segment.
        /// </summary>
        private static bool IsCurrentDeviceInSegement(SegmentDefinition definition)
        {
            ///Check OS version requirements
            if (!IsDeviceAtOrBelowOSVersion(definition))
            {
                return false;
            }

            /// Check memory requirements
            if (!IsDeviceWithinMemoryRange(definition.MinMemory, definition.MaxMemory))
            {
                return false;
            }

            /// Check GPU requirements
            if (!DeviceMeetsGPURequirements(definition.SupportedAndroidGPUs, definition.SupportedIOSGPUs))
            {
                var supportedGPUsString = ConstructGPURequirementList(definition);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Joins every value of the current platform's GPU enum into one string. Since output
        /// starts empty, each step prefixes ", ", so values X then Y give ", X, Y". Other platforms
        /// get a fixed message.
        /// </summary>
        private static string ConstructGPURequirementList(SegmentDefinition definition)
        {
            var output = string.Empty;

            System.Array enumValues;

            switch (Application.platform)
            {
                case RuntimePlatform.Android:
                    enumValues = System.Enum.GetValues(typeof(AndroidGPUVersion));
                    break;
                case RuntimePlatform.IPhonePlayer:
                    enumValues = System.Enum.GetValues(typeof(iOSGPUVersion));
                    break;
                default:
                    return "Invalid Platform";
            }

            foreach (var enumValue in enumValues)
            {
                output = string.Format("{0}, {1}", output, enumValue);
            }

            return output;
        }

        /// <summary>
        /// Treats the supported values as a flag mask: the device passes only if every bit of its
        /// own GPU value is also set in the mask. Example: device bits 0100 with mask 0110 give
        /// 0100, equal, so true; with mask 0011 they give 0000, so false. Platforms other than
        /// Android and iOS fail.
        /// </summary>
        private static bool DeviceMeetsGPURequirements(AndroidGPUVersion supportedAndroidGPUs, iOSGPUVersion supportedIOSGPUs)
        {
            switch (Application.platform)
            {
                case RuntimePlatform.Android:
                    var androidGPU = GPUVersionUtils.GetAndroidGPUVersion(SystemInfo.graphicsDeviceName);
                    return (androidGPU & supportedAndroidGPUs) == androidGPU;
                case RuntimePlatform.IPhonePlayer:
                    var iosGPU = GPUVersionUtils.GetIOSGPUVersion(SystemInfo.graphicsDeviceName);
                    return (iosGPU & supportedIOSGPUs) == iosGPU;
            }

            return false;
        }

        /// <summary>
        /// Passes when the device's OS enum is at or below the definition's, comparing underlying
        /// values. A definition whose version for this platform is Unknown never matches, nor does
        /// any other platform. Example: API 26 against a limit of 28 compares below, so true.
        /// </summary>
        private static bool IsDeviceAtOrBelowOSVersion(SegmentDefinition definition)
        {
            switch (Application.platform)
            {
                case RuntimePlatform.IPhonePlayer:
                    if (definition.IOSVersion == iOSVersion.Unknown)
                    {
                        return false;
                    }

                    if (OSVersionUtils.GetiOSVersion(SystemInfo.operatingSystem).CompareTo(definition.IOSVersion) <= 0)
                    {
                        return true;
                    }
                    break;
                case RuntimePlatform.Android:
                    if (definition.AndroidVersion == AndroidAPIVersion.Unknown)
                    {
                        return false;
                    }

                    if (OSVersionUtils.GetAndroidOSVersion(SystemInfo.operatingSystem).CompareTo(definition.AndroidVersion) <= 0)
                    {
                        return true;
                    }

                    break;
            }

            return false;
        }

        /// <summary>
        /// Both bounds are inclusive: with min 2048 and max 4096, totals of 2048 and 4096 pass and
        /// 4097 fails.
        /// </summary>
        private static bool IsDeviceWithinMemoryRange(uint minMemory, uint maxMemory)
        {
            var deviceTotalMemory = DeviceMemoryUtils.GetTotalMemory();

            return deviceTotalMemory >= minMemory && deviceTotalMemory <= maxMemory ? true : false;
        }

        /// <summary>
        /// Linear search with exact, case-sensitive equality on SegmentName; the first entry with
        /// that name wins, and no match logs an error and returns the defaults.
        /// </summary>
        private static SegmentSettings GetSettingsForSegment(string segmentName)
        {
            foreach (var settings in LoadedConfig.DefinitionSettings)
            {
                if (settings.SegmentName == segmentName)
                {
                    return settings;
                }
            }

            DebugTools.LogError("[SettingsProvider] - Could not find settings for segment with name '{0}', falling back on the default settings.", segmentName);
            return LoadedConfig.DefaultSettings;
        }
    }
}
