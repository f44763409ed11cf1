// Stand-in for the Unity engine: RenderTexture, a texture of a size (nothing is drawn into it).
namespace UnityEngine
{
    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; this.depth = depth; }
        /// <summary>
        /// The readWrite argument is ignored here, while Unity uses it for the texture's colour
        /// space.
        /// </summary>
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite) : this(width, height, depth) { this.format = format; }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth) { this.format = format; }
        public static RenderTexture active { get; set; }
        /// <summary>
        /// A new texture is made on every call, while Unity reuses pooled temporary textures.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0) { return new RenderTexture(width, height, depthBuffer); }
        public static void ReleaseTemporary(RenderTexture temp) { temp?.Release(); }
        public RenderTextureFormat format { get; set; }
        public int antiAliasing { get; set; } = 1;

        public int depth { get; set; }
        bool m_Created;
        public bool Create() { return m_Created = true; }
        public bool IsCreated() { return m_Created; }
        public void Release() { m_Created = false; }
    }
}
