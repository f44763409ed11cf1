// Stand-in for the Unity engine: DepthTextureMode, the textures a camera renders beside its image.
namespace UnityEngine
{
    [System.Flags] public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2, MotionVectors = 4 }
}
