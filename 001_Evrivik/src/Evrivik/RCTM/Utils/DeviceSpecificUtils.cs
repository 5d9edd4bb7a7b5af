using UnityEngine;

namespace Evrivik.RCTM.Utils
{
	/// <summary>
	/// Screen shape and device checks for layouts that differ by device. The ratio is the screen's
	/// width over its height, e.g. 16:9 gives 1.778.
	/// </summary>
	public static class DeviceSpecificUtils
	{
		private const float Ratio16x9 = 16f / 9f;
		private const float Ratio5x3 = 5f / 3f;
		// How far a ratio may be from an exact one and still count as it (chosen here).
		private const float RatioTolerance = 0.01f;

		public static float GetScreenRatio()
		{
			return (float)Screen.width / Screen.height;
		}

		/// <summary>
		/// True when the screen is longer than 16:9 (e.g. 2:1); ratio gets the screen ratio.
		/// </summary>
		public static bool IsRatioSmallerThan16x09(out float ratio)
		{
			ratio = GetScreenRatio();
			return ratio > Ratio16x9 + RatioTolerance;
		}

		/// <summary>
		/// True when the screen is squarer than 16:9 (e.g. 4:3 tablets); ratio gets the screen ratio.
		/// </summary>
		public static bool IsRatioBiggerThan16x09(out float ratio)
		{
			ratio = GetScreenRatio();
			return ratio < Ratio16x9 - RatioTolerance;
		}

		public static bool IsRatio5x3()
		{
			return Mathf.Abs(GetScreenRatio() - Ratio5x3) < RatioTolerance;
		}

		public static bool IsiPadDevice()
		{
			return SystemInfo.deviceModel != null && SystemInfo.deviceModel.StartsWith("iPad");
		}
	}
}
