// Stand-in for the Unity engine: SystemInfo, the graphics device's figures (no graphics device here).
namespace UnityEngine
{
    public static class SystemInfo
    {
        public static bool supportsInstancing { get { return false; } }
        public static long maxGraphicsBufferSize { get { return 2147483648L; } }
        public static int graphicsMemorySize { get { return 0; } }
    }
}
