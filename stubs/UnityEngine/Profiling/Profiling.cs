// Stand-in for the Unity engine: the profiler APIs (UnityEngine.Profiling and Unity.Profiling); nothing is measured.
namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static void BeginSample(string name) { }
        public static void EndSample() { }
    }
}

namespace Unity.Profiling
{
    public struct ProfilerMarker
    {
        public ProfilerMarker(string name) { }
    }
}
