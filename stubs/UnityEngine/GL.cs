// Stand-in for the Unity engine: GL, immediate-mode drawing; nothing is drawn.
using System;

namespace UnityEngine
{
    public static class GL
    {
        public const int LINES = 1;

        public static void Begin(int mode) { }
        public static void End() { }
        public static void Color(Color c) { }
        public static void Vertex3(float x, float y, float z) { }
        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void LoadPixelMatrix() { }
        public static void IssuePluginEvent(IntPtr callback, int eventID) { }
    }
}
