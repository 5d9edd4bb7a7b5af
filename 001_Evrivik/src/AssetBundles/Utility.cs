using UnityEngine;

namespace AssetBundles
{
	public static class Utility
	{
		/// <summary>
		/// The name of the asset bundle folder built for the running platform.
		/// </summary>
		public static string GetPlatformName()
		{
			switch (Application.platform)
			{
				case RuntimePlatform.Android:
					return "Android";
				case RuntimePlatform.IPhonePlayer:
					return "iOS";
				default:
					return Application.platform.ToString();
			}
		}
	}
}
