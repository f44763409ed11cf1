// Stand-in for the Unity engine: Texture (rendering: a plain object).
namespace UnityEngine
{
    public class Texture : Object
    {
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
        public System.IntPtr GetNativeTexturePtr() { return System.IntPtr.Zero; }
    }
}
