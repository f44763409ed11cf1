// Stand-in for the Unity engine: RenderTextureReadWrite, the colour space of render textures.
namespace UnityEngine
{
    public enum RenderTextureReadWrite { Default = 0, Linear = 1, sRGB = 2 }
}
