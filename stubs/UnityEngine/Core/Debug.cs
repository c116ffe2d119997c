// Stand-in for the Unity engine: Debug. Log lines go to standard output (or to the writer a host sets).
using System;
using System.IO;

namespace UnityEngine
{
    public static class Debug
    {
        /// <summary>Where log lines go; a test may set it to TextWriter.Null.</summary>
        public static TextWriter Output = Console.Out;
        public static bool isDebugBuild { get { return true; } }

        public static void Log(object message) { Output.WriteLine(message); }
        public static void Log(object message, Object context) { Log(message); }
        public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
        public static void LogWarning(object message) { Output.WriteLine("Warning: " + message); }
        public static void LogWarning(object message, Object context) { LogWarning(message); }
        public static void LogWarningFormat(string format, params object[] args) { LogWarning(string.Format(format, args)); }
        public static void LogError(object message) { Output.WriteLine("Error: " + message); }
        public static void LogError(object message, Object context) { LogError(message); }
        public static void LogErrorFormat(string format, params object[] args) { LogError(string.Format(format, args)); }
        public static void LogException(Exception exception) { Output.WriteLine("Exception: " + exception); }
        public static void LogException(Exception exception, Object context) { LogException(exception); }
        public static void Assert(bool condition) { if (!condition) LogError("Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) LogError("Assertion failed: " + message); }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f, bool depthTest = true) { }
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f, bool depthTest = true) { }
        public static void Break() { }
    }
}

namespace UnityEngine.Assertions
{
    public static class Assert
    {
        public static void IsTrue(bool condition, string message = null) { if (!condition) Debug.LogError("Assertion failed: " + message); }
        public static void IsFalse(bool condition, string message = null) { IsTrue(!condition, message); }
        public static void IsNotNull(object value, string message = null) { IsTrue(value != null, message); }
        public static void IsNull(object value, string message = null) { IsTrue(value == null, message); }
        public static void AreEqual<T>(T expected, T actual, string message = null) { IsTrue(Equals(expected, actual), message); }
    }
}
