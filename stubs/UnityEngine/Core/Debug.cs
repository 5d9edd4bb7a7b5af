// Stand-in for UnityEngine.Debug: log lines to stdout (Log) and stderr (warnings, errors, exceptions, failed asserts).
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static bool isDebugBuild => true;
        static string Text(object m, Object ctx) => (m is null ? "Null" : m.ToString()) + (ctx is null ? "" : $" ({ctx.name})");
        public static void Log(object message) => Console.Out.WriteLine("[Unity] " + Text(message, null));
        public static void Log(object message, Object context) => Console.Out.WriteLine("[Unity] " + Text(message, context));
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
        public static void LogWarning(object message) => Console.Error.WriteLine("[Unity warning] " + Text(message, null));
        public static void LogWarning(object message, Object context) => Console.Error.WriteLine("[Unity warning] " + Text(message, context));
        public static void LogError(object message) => Console.Error.WriteLine("[Unity error] " + Text(message, null));
        public static void LogError(object message, Object context) => Console.Error.WriteLine("[Unity error] " + Text(message, context));
        public static void LogException(Exception exception) => Console.Error.WriteLine("[Unity exception] " + exception);
        public static void Assert(bool condition) { if (!condition) LogError("Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) LogError("Assertion failed: " + message); }
    }
}
