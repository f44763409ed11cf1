// Stand-in for the Unity engine: immediate-mode GUI (GUI, GUILayout, styles, Event). Nothing is drawn and no
// input reaches it: controls hand back their values unchanged and buttons are never pressed.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum EventType { MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8, Used = 12 }

    public class Event
    {
        /// <summary>
        /// Outside a GUI pass this stub still gives a Layout event, whereas Unity's Event.current
        /// is null there.
        /// </summary>
        public static Event current { get; set; } = new Event { type = EventType.Layout };
        public EventType type { get; set; }
        public Vector2 mousePosition { get; set; }
        public int button { get; set; }
        public KeyCode keyCode { get; set; }
        public bool shift { get; set; }
        public bool control { get; set; }
        public bool alt { get; set; }
        public bool isKey => type == EventType.KeyDown || type == EventType.KeyUp;
        public bool isMouse => type == EventType.MouseDown || type == EventType.MouseUp || type == EventType.MouseMove || type == EventType.MouseDrag;
        public void Use() { type = EventType.Used; }
    }

    public class GUIStyleState
    {
        public Texture2D background { get; set; }
        public Color textColor { get; set; } = Color.black;
    }

    public class GUIStyle
    {
        public static GUIStyle none => new GUIStyle();
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public Font font { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool wordWrap { get; set; }
        public GUIStyle() { }
        /// <summary>
        /// The size is an estimate: half the font size per character wide and 1.2 font sizes high,
        /// with 12 used when fontSize is unset. For example, "Hello" at size 20 gives 50 by 24.
        /// Unity measures the font's real glyphs instead.
        /// </summary>
        public Vector2 CalcSize(GUIContent content) { float size = fontSize > 0 ? fontSize : 12; return new Vector2((content?.text?.Length ?? 0) * size * 0.5f, size * 1.2f); }
        public GUIStyle(GUIStyle other) { normal = other.normal; font = other.font; fontSize = other.fontSize; fontStyle = other.fontStyle; alignment = other.alignment; wordWrap = other.wordWrap; }
    }

    public class GUIContent
    {
        public static GUIContent none => new GUIContent(string.Empty);
        public string text { get; set; }
        public Texture image { get; set; }
        public string tooltip { get; set; }
        public GUIContent() { text = string.Empty; }
        public GUIContent(string text) { this.text = text; }
        public GUIContent(string text, Texture image) { this.text = text; this.image = image; }
    }

    public class GUISkin : ScriptableObject
    {
        public GUIStyle box { get; set; } = new GUIStyle();
        public GUIStyle button { get; set; } = new GUIStyle();
        public GUIStyle label { get; set; } = new GUIStyle();
        public GUIStyle textField { get; set; } = new GUIStyle();
        /// <summary>
        /// Any name gives a new copy of the label style here, whereas Unity looks the name up among
        /// the skin's styles and reports an error when it is missing.
        /// </summary>
        public GUIStyle GetStyle(string styleName) { return new GUIStyle(label); }
    }

    public sealed class GUILayoutOption
    {
        internal readonly float m_Value;
        internal GUILayoutOption(float value) { m_Value = value; }
    }

    public static class GUIUtility
    {
        private static int s_Id;
        public static int hotControl { get; set; }
        public static string systemCopyBuffer { get; set; } = "";
        /// <summary>
        /// IDs here keep counting up across every call and event. Unity restarts its count on each
        /// event, so a control keeps the same ID between Layout and Repaint.
        /// </summary>
        public static int GetControlID(FocusType focus) { return ++s_Id; }
        public static int GetControlID(int hint, FocusType focus) { return ++s_Id; }
        public static int GetControlID(FocusType focus, Rect position) { return ++s_Id; }
    }

    public enum FocusType { Passive, Keyboard }

    public static class GUI
    {
        private static GUISkin s_Skin;
        public static GUISkin skin { get { return s_Skin ?? (s_Skin = ScriptableObject.CreateInstance<GUISkin>()); } set { s_Skin = value; } }
        public static Color color { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;
        public static Color contentColor { get; set; } = Color.white;
        public static bool enabled { get; set; } = true;
        public static bool changed { get; set; }
        public static int depth { get; set; }
        public static void Box(Rect position, string text) { }
        public static void Box(Rect position, GUIContent content) { }
        public static void Box(Rect position, string text, GUIStyle style) { }
        public static void Box(Rect position, GUIContent content, GUIStyle style) { }
        public static void Label(Rect position, string text) { }
        public static void Label(Rect position, GUIContent content) { }
        public static void Label(Rect position, string text, GUIStyle style) { }
        public static void Label(Rect position, GUIContent content, GUIStyle style) { }
        public static bool Button(Rect position, string text) { return false; }
        public static bool Button(Rect position, GUIContent content) { return false; }
        public static bool Button(Rect position, string text, GUIStyle style) { return false; }
        public static bool Button(Rect position, GUIContent content, GUIStyle style) { return false; }
        public static bool Button(Rect position, Texture image) { return false; }
        public static bool Button(Rect position, Texture image, GUIStyle style) { return false; }
        public static string TextField(Rect position, string text) { return text; }
        public static string TextField(Rect position, string text, GUIStyle style) { return text; }
        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue) { return Mathf.Clamp(value, Mathf.Min(leftValue, rightValue), Mathf.Max(leftValue, rightValue)); }
        public static void DrawTexture(Rect position, Texture image) { }
        public static bool Toggle(Rect position, bool value, string text) { return value; }
        public static void BeginGroup(Rect position) { }
        public static void EndGroup() { }
    }

    public static class GUILayout
    {
        public static GUILayoutOption Width(float width) { return new GUILayoutOption(width); }
        public static GUILayoutOption Height(float height) { return new GUILayoutOption(height); }
        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
        public static void EndScrollView() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static void Box(string text, params GUILayoutOption[] options) { }
        public static void Box(GUIContent content, params GUILayoutOption[] options) { }
        public static void Box(string text, GUIStyle style, params GUILayoutOption[] options) { }
        public static void Box(Texture image, GUIStyle style, params GUILayoutOption[] options) { }
        public static void Box(GUIContent content, GUIStyle style, params GUILayoutOption[] options) { }
        public static void Label(string text, params GUILayoutOption[] options) { }
        public static bool Button(string text, params GUILayoutOption[] options) { return false; }
        public static bool Button(GUIContent content, params GUILayoutOption[] options) { return false; }
        public static bool Button(GUIContent content, GUIStyle style, params GUILayoutOption[] options) { return false; }
        public static void Space(float pixels) { }
        public static void FlexibleSpace() { }
    }

    public static class GUILayoutUtility
    {
        private static Rect s_Last;
        public static Rect GetLastRect() { return s_Last; }
        /// <summary>
        /// Every rect sits at the origin with the asked size here, whereas Unity's layout places it
        /// after the controls before it.
        /// </summary>
        public static Rect GetRect(float width, float height) { return s_Last = new Rect(0, 0, width, height); }
        public static Rect GetRect(float width, float height, params GUILayoutOption[] options) { return s_Last = new Rect(0, 0, width, height); }
        public static Rect GetRect(GUIContent content, GUIStyle style, params GUILayoutOption[] options) { return s_Last = new Rect(0, 0, 0, 0); }
    }
}
