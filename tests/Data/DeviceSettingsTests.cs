/*
 * Checks the device-segmented settings. The GPU and OS name parsers are pure lookups, tested row
 * by row. The last theory hands SettingsProvider a settings document with segment definitions,
 * default settings (quality 3) and settings for segment "any" (quality 1). It then reads which
 * segment and quality the device gets.
 */
using Evrivik.Core.DeviceSegmentedSettings;
using Evrivik.Core.DeviceSegmentedSettings.Utils;
using UnityStandIn;
using Xunit;

namespace Game.Tests.Data
{
    // The per-device settings: the device's GPU and OS read from their names, and the first segment the device fits.
    public class DeviceSettingsTests
    {
        /// <summary>
        /// Only listed models get their own flag, and only in the expected spelling: "Adreno 630"
        /// without (TM) and the unlisted 618 give UnknownAdreno, and a name that is neither Adreno
        /// nor Mali gives Unknown.
        /// </summary>
        [Theory]
        [InlineData("Adreno (TM) 630", AndroidGPUVersion.Adreno630)]
        [InlineData("Adreno (TM) 618", AndroidGPUVersion.UnknownAdreno)]
        [InlineData("Adreno 630", AndroidGPUVersion.UnknownAdreno)]
        [InlineData("Mali-G76 MP10", AndroidGPUVersion.MaliG76)]
        [InlineData("Mali-T880", AndroidGPUVersion.MaliT880)]
        [InlineData("Mali-400 MP", AndroidGPUVersion.UnknownMali)]
        [InlineData("PowerVR Rogue GE8320", AndroidGPUVersion.Unknown)]
        public void AndroidGpuNameGivesItsFlag(string name, AndroidGPUVersion gpu)
        {
            Assert.Equal(gpu, GPUVersionUtils.GetAndroidGPUVersion(name));
        }

        /// <summary>
        /// Listed A-series chips map by number, and an unlisted one gives UnknownASeries. A PowerVR
        /// name gives UnknownPowerVRSeries, and anything else gives Unknown.
        /// </summary>
        [Theory]
        [InlineData("Apple A12 GPU", iOSGPUVersion.A12)]
        [InlineData("Apple A7 GPU", iOSGPUVersion.A7)]
        [InlineData("Apple A13 GPU", iOSGPUVersion.UnknownASeries)]
        [InlineData("PowerVR SGX 543", iOSGPUVersion.UnknownPowerVRSeries)]
        [InlineData("Null Device", iOSGPUVersion.Unknown)]
        public void IosGpuNameGivesItsFlag(string name, iOSGPUVersion gpu)
        {
            Assert.Equal(gpu, GPUVersionUtils.GetIOSGPUVersion(name));
        }

        /// <summary>
        /// The level comes from the API-nn part, and the build suffix is ignored; without that
        /// part, or on an iOS string, the result is Unknown.
        /// </summary>
        [Theory]
        [InlineData("Android OS 9 / API-28 (PPR1.180610.011)", AndroidAPIVersion.Android_API28)]
        [InlineData("Android OS 5.0 / API-21", AndroidAPIVersion.Android_API21)]
        [InlineData("Android OS", AndroidAPIVersion.Unknown)]
        [InlineData("iOS 12.1", AndroidAPIVersion.Unknown)]
        public void AndroidVersionIsTheApiLevel(string os, AndroidAPIVersion version)
        {
            Assert.Equal(version, OSVersionUtils.GetAndroidOSVersion(os));
        }

        /// <summary>
        /// Only the major number counts, so 9.3.5 gives iOS_9.
        /// </summary>
        [Theory]
        [InlineData("iOS 12.1", iOSVersion.iOS_12)]
        [InlineData("iOS 9.3.5", iOSVersion.iOS_9)]
        [InlineData("Android OS 9 / API-28", iOSVersion.Unknown)]
        public void IosVersionIsTheMajorNumber(string os, iOSVersion version)
        {
            Assert.Equal(version, OSVersionUtils.GetiOSVersion(os));
        }

        // Segment definitions for the device the engine stand-in reports (an Android phone whose GPU is not named), tried in order.
        const string NeedsOneMegabyte = "{\"name\":\"tiny\",\"minMemory\":0,\"maxMemory\":1,\"supportedAndroidGPUs\":1946157055}";
        /// <summary>
        /// Differs from FitsAny only in supportedAndroidGPUs, and the rows expect the device not to
        /// fit it.
        /// </summary>
        const string NeedsAdreno = "{\"name\":\"adreno\",\"minMemory\":0,\"maxMemory\":4294967295,\"supportedAndroidGPUs\":268566527}";
        /// <summary>
        /// Differs from FitsAny only in maxAndroidVersion 0, which the rows also expect the device
        /// to fail.
        /// </summary>
        const string NeedsAndroidVersionKnown = "{\"name\":\"unknownos\",\"minMemory\":0,\"maxMemory\":4294967295,\"maxAndroidVersion\":0,\"supportedAndroidGPUs\":1946157055}";
        const string FitsAny = "{\"name\":\"any\",\"minMemory\":0,\"maxMemory\":4294967295,\"supportedAndroidGPUs\":1946157055}";
        /// <summary>
        /// Has the same limits as FitsAny, under a name that segmentSettings has no entry for.
        /// </summary>
        const string FitsAnyOther = "{\"name\":\"unlisted\",\"minMemory\":0,\"maxMemory\":4294967295,\"supportedAndroidGPUs\":1946157055}";

        /// <summary>
        /// In the first three rows the first definition rejects the device and "any" fits, giving
        /// quality 1. In the fourth nothing fits, so the default segment and quality 3 apply. In
        /// the fifth "unlisted" fits first and the default settings apply.
        /// </summary>
        [Theory]
        [InlineData(NeedsOneMegabyte + "," + FitsAny, "any", 1)]
        [InlineData(NeedsAdreno + "," + FitsAny, "any", 1)]
        [InlineData(NeedsAndroidVersionKnown + "," + FitsAny, "any", 1)]
        [InlineData(NeedsOneMegabyte + "," + NeedsAdreno, "default", 3)]
        [InlineData(FitsAnyOther + "," + FitsAny, "default", 3)] // first fit wins, though it has no settings
        public void DeviceGetsTheSettingsOfTheFirstSegmentItFits(string definitions, string segment, int quality)
        {
            EngineLoop.Reset();
            SettingsProvider.ApplySettings("{\"segmentDefinitions\":[" + definitions + "]," +
                "\"defaultSettings\":{\"segmentName\":\"default\",\"intProperties\":{\"keys\":[\"quality\"],\"values\":[3]}}," +
                "\"segmentSettings\":[{\"segmentName\":\"any\",\"intProperties\":{\"keys\":[\"quality\"],\"values\":[1]}}]}");

            SegmentSettings settings = SettingsProvider.GetDeviceSpecificSettings();

            Assert.Equal(segment, settings.SegmentName);
            Assert.Equal(quality, settings.GetIntProperty("quality"));
        }
    }
}
