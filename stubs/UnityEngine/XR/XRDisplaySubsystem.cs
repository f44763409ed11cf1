// Stand-in for the Unity engine: XRDisplaySubsystem, the headset display, and the mirror-view blit modes
// (Unity's constants). No headset is present: nothing is shown.
namespace UnityEngine.XR
{
    public class XRDisplaySubsystem : ISubsystem
    {
        public bool running { get; private set; }
        public int preferredMirrorBlitMode { get; private set; }
        public void SetPreferredMirrorBlitMode(int blitMode) { preferredMirrorBlitMode = blitMode; }
    }

    public static class XRMirrorViewBlitMode
    {
        public const int Default = 0, LeftEye = -1, RightEye = -2, SideBySide = -3, SideBySideOcclusionMesh = -4, Distort = -5, None = -6;
    }
}
