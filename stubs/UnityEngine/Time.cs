// Stand-in for the Unity engine: Time, advanced by the frame loop (a fixed step per frame, see PlayerLoop.cs);
// realtimeSinceStartup is the wall clock.
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        static readonly Stopwatch s_Clock = Stopwatch.StartNew();
        internal static float s_Time, s_DeltaTime, s_FixedTime;
        internal static bool s_InFixedUpdate;

        public static float time { get { return s_InFixedUpdate ? s_FixedTime : s_Time; } }
        public static float deltaTime { get { return s_InFixedUpdate ? PlayerLoop.FixedStep * timeScale : s_DeltaTime; } }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
        public static float realtimeSinceStartup { get { return (float)s_Clock.Elapsed.TotalSeconds; } }
    }
}
