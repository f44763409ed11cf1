// Stand-in for the Unity engine: RenderTexture, a texture of a size (nothing is drawn into it).
namespace UnityEngine
{
    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; this.depth = depth; }

        public int width { get; set; }
        public int height { get; set; }
        public int depth { get; set; }
        public bool Create() { return true; }
        public void Release() { }
    }
}
