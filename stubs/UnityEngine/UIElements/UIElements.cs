// Stand-in for the Unity engine: UI Toolkit assets (data holders) and the image element.
namespace UnityEngine.UIElements
{
    public class VisualTreeAsset : ScriptableObject { }
    public class StyleSheet : ScriptableObject { }
    public class Image { }
}
