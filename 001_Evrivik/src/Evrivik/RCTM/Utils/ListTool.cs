using System.Collections.Generic;

namespace Evrivik.RCTM.Utils
{
	/// <summary>
	/// List helpers: an in-place shuffle on the engine's random numbers.
	/// </summary>
	public static class ListTool
	{
		public static void Shuffle<T>(this IList<T> list)
		{
			for (int i = list.Count - 1; i > 0; i--)
			{
				int j = UnityEngine.Random.Range(0, i + 1);
				T swap = list[i];
				list[i] = list[j];
				list[j] = swap;
			}
		}
	}
}
