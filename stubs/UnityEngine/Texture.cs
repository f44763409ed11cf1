// Stand-in for the Unity engine: Texture (rendering: a plain object of a size and sampling modes).
namespace UnityEngine
{
    public class Texture : Object
    {
        public int width { get; set; }
        public int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
        public System.IntPtr GetNativeTexturePtr() { return System.IntPtr.Zero; }
    }
}
