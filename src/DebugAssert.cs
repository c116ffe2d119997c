/*
 * Wraps Unity's Debug logging and ray drawing so that calls to these methods are compiled out
 * unless ENABLE_DEBUG_ASSERT is defined; the three log methods print only when the check passed in
 * is false.
 */
using System.Diagnostics;
using UnityEngine;

public class DebugAssert
{
    //--------------------------------------------------------------

    [Conditional("ENABLE_DEBUG_ASSERT")]
	public static void Log(bool checkGreen, string log)
    {
        // Logs only on a failed check, so callers pass the condition expected to hold: Log(hp >=
        // 0, msg) prints when hp is -1.
        if (!checkGreen)
        {
            UnityEngine.Debug.Log(log);
        }
    }

    //--------------------------------------------------------------

    [Conditional("ENABLE_DEBUG_ASSERT")]
	public static void LogWarnig(bool checkGreen, string log)
    {
        if (!checkGreen)
        {
            UnityEngine.Debug.LogWarning(log);
        }
    }

    //--------------------------------------------------------------

    [Conditional("ENABLE_DEBUG_ASSERT")]
	public static void LogError(bool checkGreen, string log)
    {
        if (!checkGreen)
        {
            UnityEngine.Debug.LogError(log);
        }
    }

    //--------------------------------------------------------------

    [Conditional("ENABLE_DEBUG_ASSERT")]
	public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0.0f, bool depthTest = true)
    {
        // Forwards unchanged; the default duration of 0 shows the ray for one frame.
        UnityEngine.Debug.DrawRay(start, dir, color, duration, depthTest);
    }
    
}
