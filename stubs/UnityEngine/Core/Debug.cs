// Stand-in for UnityEngine.Debug (engine core): writes to the console and raises Application.logMessageReceived.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        static void Write(LogType type, string message, string stackTrace)
        {
            string prefix = type == LogType.Log ? string.Empty : "[" + type + "] ";
            Console.WriteLine(prefix + message);
            if (type == LogType.Exception && !string.IsNullOrEmpty(stackTrace)) Console.WriteLine(stackTrace);
            Application.RaiseLog(message, stackTrace ?? string.Empty, type);
        }

        static string Text(object message)
        {
            return message == null ? "Null" : message.ToString();
        }

        public static void Log(object message) { Write(LogType.Log, Text(message), null); }
        /// <summary>
        /// This stub ignores the context object. Unity uses it to link the console entry to that
        /// object in the Editor.
        /// </summary>
        public static void Log(object message, Object context) { Log(message); }
        public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
        public static void LogWarning(object message) { Write(LogType.Warning, Text(message), null); }
        public static void LogWarning(object message, Object context) { LogWarning(message); }
        public static void LogError(object message) { Write(LogType.Error, Text(message), null); }
        public static void LogError(object message, Object context) { LogError(message); }

        public static void LogException(Exception exception)
        {
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace);
        }

        public static void LogException(Exception exception, Object context) { LogException(exception); }

        public static void Assert(bool condition)
        {
            if (!condition) Write(LogType.Assert, "Assertion failed", null);
        }

        public static void Assert(bool condition, object message)
        {
            if (!condition) Write(LogType.Assert, Text(message), null);
        }

        /// <summary>
        /// These draw nothing in this stub, unlike Unity, which shows the line or ray in the Scene
        /// view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
    }
}
