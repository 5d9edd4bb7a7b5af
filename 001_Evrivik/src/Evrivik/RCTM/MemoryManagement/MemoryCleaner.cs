using System;
using UnityEngine;

namespace Evrivik.RCTM.MemoryManagement
{
	/// <summary>
	/// Frees what a closed view or ceremony left behind.
	/// </summary>
	public static class MemoryCleaner
	{
		public static void CleanMemory()
		{
			Resources.UnloadUnusedAssets();
			GC.Collect();
		}
	}
}
