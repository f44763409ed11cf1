// Stand-in for Unity's UI package: Text, a label.
namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        [SerializeField] protected string m_Text = string.Empty;
        public virtual string text { get { return m_Text; } set { m_Text = value ?? string.Empty; } }
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool supportRichText { get; set; } = true;
        public bool resizeTextForBestFit { get; set; }
        public HorizontalWrapMode horizontalOverflow { get; set; }
        public VerticalWrapMode verticalOverflow { get; set; }
        /// <summary>
        /// Estimated here: 10 characters at size 14 give a width of 70. Unity measures the font's
        /// laid-out text.
        /// </summary>
        public virtual float preferredWidth => text.Length * fontSize * 0.5f;
        public virtual float preferredHeight => fontSize * 1.2f;
    }
}
