// Stand-in for the Unity engine: Input. The host (the start program or a test) says what is held in each frame;
// GetButtonDown/GetKeyDown answer for the frame a button went down, GetButtonUp/GetKeyUp for the frame it came up.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        static readonly HashSet<string> s_buttons = new HashSet<string>(), s_prevButtons = new HashSet<string>();
        static readonly HashSet<KeyCode> s_keys = new HashSet<KeyCode>(), s_prevKeys = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> s_axes = new Dictionary<string, float>();

        internal static void Reset()
        {
            s_buttons.Clear(); s_prevButtons.Clear(); s_keys.Clear(); s_prevKeys.Clear(); s_axes.Clear();
        }
        internal static void EndFrame()
        {
            s_prevButtons.Clear(); s_prevButtons.UnionWith(s_buttons);
            s_prevKeys.Clear(); s_prevKeys.UnionWith(s_keys);
        }

        // ---- host side ----
        /// <summary>Holds or releases a button by its input name ("Submit", "Cancel", "Start", "L" ...).</summary>
        public static void SetButton(string buttonName, bool held) { if (held) s_buttons.Add(buttonName); else s_buttons.Remove(buttonName); }
        /// <summary>Sets an axis by its input name ("Horizontal", "Vertical" ...), -1..1.</summary>
        public static void SetAxis(string axisName, float value) { s_axes[axisName] = value; }
        /// <summary>Releases every button, key and axis.</summary>
        public static void ReleaseAll() { s_buttons.Clear(); s_keys.Clear(); s_axes.Clear(); }

        // ---- game side ----
        public static bool GetButton(string buttonName) { return s_buttons.Contains(buttonName); }
        public static bool GetButtonDown(string buttonName) { return s_buttons.Contains(buttonName) && !s_prevButtons.Contains(buttonName); }
        public static bool GetButtonUp(string buttonName) { return !s_buttons.Contains(buttonName) && s_prevButtons.Contains(buttonName); }
        public static float GetAxisRaw(string axisName) { float v; return s_axes.TryGetValue(axisName, out v) ? Mathf.Clamp(v, -1f, 1f) : 0f; }
        public static bool GetKey(KeyCode key) { return s_keys.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return s_keys.Contains(key) && !s_prevKeys.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return !s_keys.Contains(key) && s_prevKeys.Contains(key); }
    }
}
