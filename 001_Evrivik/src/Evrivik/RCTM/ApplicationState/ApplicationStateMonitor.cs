using Evrivik.RCTM.Events;
using UnityEngine;

namespace Evrivik.RCTM.ApplicationState
{
	/// <summary>
	/// Turns the engine's application pause and quit messages into ApplicationStateEvent
	/// dispatches, from a hidden object that lives through scene loads.
	/// </summary>
	public class ApplicationStateMonitor : MonoBehaviour
	{
		private static ApplicationStateMonitor instance;

		/// <summary>
		/// Creates the monitor once; later calls do nothing.
		/// </summary>
		public static void Initialize()
		{
			if (instance != null)
			{
				return;
			}

			GameObject monitorObject = new GameObject("ApplicationStateMonitor");
			DontDestroyOnLoad(monitorObject);
			instance = monitorObject.AddComponent<ApplicationStateMonitor>();
		}

		private void OnApplicationPause(bool paused)
		{
			EventSystem.Dispatch(paused ? ApplicationStateEvent.ApplicationMinimized : ApplicationStateEvent.ApplicationResumed);
		}

		private void OnApplicationQuit()
		{
			EventSystem.Dispatch(ApplicationStateEvent.ApplicationQuit);
		}
	}
}
