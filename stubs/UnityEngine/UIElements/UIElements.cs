// Stand-in for the Unity engine: UI Toolkit assets (data holders).
namespace UnityEngine.UIElements
{
    public class VisualTreeAsset : ScriptableObject { }
    public class StyleSheet : ScriptableObject { }
}
