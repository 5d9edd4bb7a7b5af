// Stand-in for UnityEngine.Debug: log lines to stdout (Log) and stderr (warnings, errors, exceptions).
using System;

namespace UnityEngine
{
    public static class Debug
    {
        static string Text(object m) => m is null ? "Null" : m.ToString();
        public static void Log(object message) => Console.Out.WriteLine("[Unity] " + Text(message));
        public static void LogWarning(object message) => Console.Error.WriteLine("[Unity warning] " + Text(message));
        public static void LogError(object message) => Console.Error.WriteLine("[Unity error] " + Text(message));
        public static void LogException(Exception exception) => Console.Error.WriteLine("[Unity exception] " + exception);
    }
}
