// Stand-in for the Unity engine: SpriteRenderer, a renderer of a sprite (nothing is drawn).
namespace UnityEngine
{
    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }
}
