// Stand-in for the Unity engine: Debug. Log lines go to standard output (or to the writer a host sets).
using System;
using System.IO;

namespace UnityEngine
{
    public static class Debug
    {
        /// <summary>Where log lines go; a test may set it to TextWriter.Null.</summary>
        public static TextWriter Output = Console.Out;

        public static void Log(object message) { Output.WriteLine(message); }
        public static void LogWarning(object message) { Output.WriteLine("Warning: " + message); }
        public static void LogError(object message) { Output.WriteLine("Error: " + message); }
        public static void LogException(Exception exception) { Output.WriteLine("Exception: " + exception); }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f, bool depthTest = true) { }
    }
}

namespace UnityEngine.Assertions
{
    public static class Assert { }
}
