// Stand-in for the Unity engine: Space, SendMessageOptions, HideFlags, TextAnchor and KeyCode, as Unity defines them.
using System;

namespace UnityEngine
{
    public enum Space { World = 0, Self = 1 }

    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    [Flags]
    public enum HideFlags
    {
        DontSave = 52,
        HideAndDontSave = 61,
    }

    public enum TextAnchor { MiddleLeft = 3, MiddleCenter = 4 }

    public enum KeyCode
    {
        UpArrow = 273, DownArrow = 274,
    }
}
