// Stand-in for the Unity engine: TextureFormat, the pixel layouts the code names.
namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RG16 = 62, R8 = 63 }
}
