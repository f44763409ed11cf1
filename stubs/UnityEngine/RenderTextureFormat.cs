// Stand-in for the Unity engine: RenderTextureFormat, the pixel layouts of render textures.
namespace UnityEngine
{
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7 }
}
