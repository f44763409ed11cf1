// Stand-in for the Unity engine: StereoTargetEyeMask, the eyes of a stereo display a camera renders to.
namespace UnityEngine
{
    public enum StereoTargetEyeMask { None = 0, Left = 1, Right = 2, Both = 3 }
}
