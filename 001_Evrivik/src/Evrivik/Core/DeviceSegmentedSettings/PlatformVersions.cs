/*
 * Defines device-segmentation keys for Android and iOS. The OS version enums use the real version
 * number as each value, with Unknown at 0 and Any at the sentinel 9999. The GPU enums are bit
 * flags, so a single value can match several GPUs at once.
 */
using System;

namespace Evrivik.Core.DeviceSegmentedSettings
{
	public enum AndroidAPIVersion
	{
		Unknown,
		Android_API21 = 21,
		Android_API22 = 22,
		Android_API23 = 23,
		Android_API24 = 24,
		Android_API25 = 25,
		Android_API26 = 26,
		Android_API27 = 27,
		Android_API28 = 28,
		Any = 9999
	}

	[Flags]
	public enum AndroidGPUVersion
	{
		Adreno640 = 1,
		Adreno630 = 2,
		Adreno613 = 4,
		Adreno540 = 8,
		Adreno530 = 16,
		Adreno512 = 32,
		Adreno510 = 64,
		Adreno509 = 128,
		Adreno508 = 256,
		Adreno506 = 512,
		Adreno505 = 1024,
		Adreno430 = 2048,
		Adreno420 = 4096,
		Adreno418 = 8192,
		Adreno405 = 16384,
		Adreno330 = 32768,
		Adreno320 = 65536,
		MaliG76 = 131072,
		MaliG72 = 262144,
		MaliG71 = 524288,
		MaliG51 = 1048576,
		MaliT880 = 2097152,
		MaliT860 = 4194304,
		MaliT830 = 8388608,
		MaliT760 = 16777216,
		MaliT628 = 33554432,
		UnknownAdreno = 268435456,
		UnknownMali = 536870912,
		Unknown = 1073741824,
		/// <summary>
		/// Composite masks: AnyAdreno is the 17 Adreno bits (131071) plus UnknownAdreno, AnyMali is
		/// the nine Mali bits plus UnknownMali, and Any ORs both together with Unknown.
		/// </summary>
		AnyAdreno = 268566527,
		AnyMali = 603848704,
		Any = 1946157055
	}

	[Flags]
	public enum iOSGPUVersion
	{
		A7 = 1,
		A8 = 2,
		A9 = 4,
		A10 = 8,
		A11 = 16,
		A12 = 32,
		UnknownASeries = 268435456,
		UnknownPowerVRSeries = 536870912,
		Unknown = 1073741824,
		AnyASeries = 268435519,
		/// <summary>
		/// AnyPowerVRSeries is just the unknown PowerVR bit, because no specific PowerVR member
		/// exists. Any is the six A-series bits (63) plus the three unknown bits.
		/// </summary>
		AnyPowerVRSeries = 536870912,
		Any = 1879048255
	}

	public enum iOSVersion
	{
		Unknown,
		iOS_7 = 7,
		iOS_8,
		iOS_9,
		iOS_10,
		iOS_11,
		iOS_12,
		Any = 9999
	}
}
