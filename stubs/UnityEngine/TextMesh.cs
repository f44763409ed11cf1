// Stand-in for the Unity engine: TextMesh, a 3D text label as its text, anchor and colour (nothing is drawn).
namespace UnityEngine
{
    public class TextMesh : Component
    {
        public string text { get; set; } = "";
        public TextAnchor anchor { get; set; }
        public Color color { get; set; } = Color.white;
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public float characterSize { get; set; } = 1f;
    }
}
