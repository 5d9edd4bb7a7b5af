using System.Collections;
using UnityEngine;

namespace Copper.Utils
{
	/// <summary>
	/// Runs coroutines for code that is not a MonoBehaviour, on a hidden object that lives through
	/// scene loads.
	/// </summary>
	public static class CoroutineRunner
	{
		private class Runner : MonoBehaviour
		{
		}

		private static Runner runner;

		private static Runner Host
		{
			get
			{
				if (runner == null)
				{
					GameObject host = new GameObject("CoroutineRunner");
					host.hideFlags = HideFlags.HideAndDontSave;
					Object.DontDestroyOnLoad(host);
					runner = host.AddComponent<Runner>();
				}
				return runner;
			}
		}

		public static Coroutine RunCoroutine(this IEnumerator routine)
		{
			if (routine == null)
			{
				return null;
			}
			return Host.StartCoroutine(routine);
		}

		public static void StopCoroutine(IEnumerator routine)
		{
			if (routine != null && runner != null)
			{
				runner.StopCoroutine(routine);
			}
		}
	}
}
