using UnityEngine;

namespace Evrivik.RCTM.Debugging
{
	/// <summary>
	/// The game's log: messages with optional string.Format arguments, written to the engine log.
	/// </summary>
	public static class DebugTools
	{
		public static void Log(string message, params object[] args)
		{
			Debug.Log(Format(message, args));
		}

		public static void LogError(string message, params object[] args)
		{
			Debug.LogError(Format(message, args));
		}

		/// <summary>
		/// Logs an object with all its serialized fields (a string as it is).
		/// </summary>
		public static void LogWholeObject(object obj)
		{
			if (obj == null || obj is string)
			{
				Debug.Log(obj as string);
				return;
			}
			Debug.Log(obj.GetType().Name + " " + JsonUtility.ToJson(obj, true));
		}

		private static string Format(string message, object[] args)
		{
			return args == null || args.Length == 0 ? message : string.Format(message, args);
		}
	}
}
