// Stand-in for the Unity engine: how a texture repeats outside 0..1.
namespace UnityEngine
{
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
}
