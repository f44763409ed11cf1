// Stand-in for the Unity engine: TextureWrapMode, how texture coordinates outside [0, 1] are sampled.
namespace UnityEngine
{
    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }
}
