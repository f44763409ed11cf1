// Stand-in for Unity's UI package: RawImage, a texture drawn in a rectangle.
namespace UnityEngine.UI
{
    public class RawImage : MaskableGraphic
    {
        [SerializeField] private Texture m_Texture;
        public Texture texture { get { return m_Texture; } set { m_Texture = value; } }
        public Rect uvRect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public override Texture mainTexture => m_Texture;
    }
}
