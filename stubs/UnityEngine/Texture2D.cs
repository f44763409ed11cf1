// Stand-in for the Unity engine: Texture2D (rendering: a plain object of a size and format).
namespace UnityEngine
{
    public class Texture2D : Texture
    {
        public int width { get; internal set; }
        public int height { get; internal set; }
        public TextureFormat format { get; private set; } = TextureFormat.RGBA32;

        public Texture2D() { }
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height) { format = textureFormat; }

        public void Apply() { }
    }
}
