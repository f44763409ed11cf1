// Stand-in for the Unity engine: the legacy Input. Nothing is pressed unless PlayerLoop.SetKey/SetMouseButton/
// SetAxis say so; a press counts as "down" for the next frame, a release as "up".
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        internal static readonly HashSet<int> s_Held = new HashSet<int>(), s_Down = new HashSet<int>(), s_Up = new HashSet<int>();
        internal static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();
        internal const int MouseBase = 1000;

        public static Vector3 mousePosition { get { return PlayerLoop.MousePosition; } }
        public static bool GetKey(KeyCode key) { return s_Held.Contains((int)key); }
        public static bool GetKeyDown(KeyCode key) { return s_Down.Contains((int)key); }
        public static bool GetKeyUp(KeyCode key) { return s_Up.Contains((int)key); }
        public static bool GetMouseButton(int button) { return s_Held.Contains(MouseBase + button); }
        public static bool GetMouseButtonDown(int button) { return s_Down.Contains(MouseBase + button); }
        public static bool GetMouseButtonUp(int button) { return s_Up.Contains(MouseBase + button); }
        public static float GetAxis(string axisName) { float v; return s_Axes.TryGetValue(axisName, out v) ? v : 0f; }
        public static bool GetButtonUp(string buttonName) { return false; }
        public static bool anyKeyDown { get { return s_Down.Count > 0; } }
    }
}
