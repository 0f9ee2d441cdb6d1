// Stand-in for the Unity engine: Debug. Messages go to standard output (errors, assertions and exceptions to
// standard error) and are handed to Application.logMessageReceived.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Every log and assert call goes through Write or LogException into Report, which prints the
    /// text and then raises Application.RaiseLog; the reporting flag keeps a log made inside a
    /// handler from being raised again.
    /// </summary>
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public class Debug
    {
        static bool reporting;

        /// <summary>
        /// Always false in this stub, whereas Unity gives true in the editor and in development
        /// builds.
        /// </summary>
        public static bool isDebugBuild { get { return false; } }

        public static void Log(object message) { Write(LogType.Log, message); }
        public static void Log(object message, Object context) { Write(LogType.Log, message); }
        public static void LogFormat(string format, params object[] args) { Write(LogType.Log, string.Format(format, args)); }
        public static void LogFormat(Object context, string format, params object[] args) { Write(LogType.Log, string.Format(format, args)); }
        public static void LogWarning(object message) { Write(LogType.Warning, message); }
        public static void LogWarning(object message, Object context) { Write(LogType.Warning, message); }
        public static void LogWarningFormat(string format, params object[] args) { Write(LogType.Warning, string.Format(format, args)); }
        public static void LogWarningFormat(Object context, string format, params object[] args) { Write(LogType.Warning, string.Format(format, args)); }
        public static void LogError(object message) { Write(LogType.Error, message); }
        public static void LogError(object message, Object context) { Write(LogType.Error, message); }
        public static void LogErrorFormat(string format, params object[] args) { Write(LogType.Error, string.Format(format, args)); }
        public static void LogErrorFormat(Object context, string format, params object[] args) { Write(LogType.Error, string.Format(format, args)); }
        public static void LogException(Exception exception) { LogException(exception, null); }

        public static void LogException(Exception exception, Object context)
        {
            Report(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "", exception.ToString());
        }

        public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, message); }
        public static void Assert(bool condition, object message, Object context) { if (!condition) Write(LogType.Assert, message); }
        public static void AssertFormat(bool condition, string format, params object[] args) { if (!condition) Write(LogType.Assert, string.Format(format, args)); }

        // Lines and rays are drawn only in the editor's scene view: nothing to draw here.
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }

        // Pauses the editor; a player goes on.
        public static void Break() { }

        static void Write(LogType type, object message)
        {
            var text = message == null ? "Null" : message.ToString();
            Report(type, text, Application.HasLogListeners ? Environment.StackTrace : "", text);
        }

        static void Report(LogType type, string condition, string stackTrace, string printed)
        {
            if (type == LogType.Log || type == LogType.Warning) Console.Out.WriteLine(type == LogType.Warning ? "Warning: " + printed : printed);
            else Console.Error.WriteLine((type == LogType.Exception ? "" : type + ": ") + printed);
            if (reporting) return;
            reporting = true;
            try { Application.RaiseLog(condition, stackTrace, type); }
            catch (Exception e) { Console.Error.WriteLine("Exception in a logMessageReceived handler: " + e); }
            finally { reporting = false; }
        }
    }
}
