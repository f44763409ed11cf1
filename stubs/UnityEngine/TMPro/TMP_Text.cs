// Stand-in for TextMesh Pro: TMP_Text and TextMeshProUGUI, UI labels (text and settings; no drawing).
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32, Strikethrough = 64 }
    public enum TextAlignmentOptions { TopLeft = 257, Top = 258, TopRight = 260, Left = 513, Center = 514, Right = 516, BottomLeft = 1025, Bottom = 1026, BottomRight = 1028 }
    public enum TextOverflowModes { Overflow, Ellipsis, Masking, Truncate, ScrollRect, Page, Linked }

    public class TMP_FontAsset : Object { }

    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = string.Empty;
        public virtual string text { get { return m_text; } set { m_text = value ?? string.Empty; } }
        public void SetText(string sourceText) { text = sourceText; }
        public TMP_FontAsset font { get; set; }
        public float fontSize { get; set; } = 36f;
        public bool enableAutoSizing { get; set; }
        public FontStyles fontStyle { get; set; }
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public TextOverflowModes overflowMode { get; set; }
        public bool enableWordWrapping { get; set; } = true;
        public bool richText { get; set; } = true;
        public Color faceColor { get { return color; } set { color = value; } }
        /// <summary>
        /// Estimated as half the font size per character, ignoring font, wrapping and tags;
        /// textBounds is built from these sizes, and ForceMeshUpdate does nothing.
        /// </summary>
        public virtual float preferredWidth => text.Length * fontSize * 0.5f;
        public virtual float preferredHeight => fontSize * 1.2f;
        public void ForceMeshUpdate() { }
        public bool autoSizeTextContainer { get; set; }
        /// <summary>The bounds of the laid-out text, from its preferred size.</summary>
        public Bounds textBounds => new Bounds(Vector3.zero, new Vector3(preferredWidth, preferredHeight, 0f));
    }

    public class TextMeshProUGUI : TMP_Text { }
}
