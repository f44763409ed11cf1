// Stand-in for the Unity engine: GL; there is no render thread, so plugin events are not sent.
using System;

namespace UnityEngine
{
    public static class GL
    {
        public static void IssuePluginEvent(IntPtr callback, int eventID) { }
    }
}
