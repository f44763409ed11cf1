// Stand-in for the Unity engine: QualitySettings, the project's settings as values.
namespace UnityEngine
{
    public static class QualitySettings
    {
        public static ColorSpace activeColorSpace { get; set; } = ColorSpace.Linear;
    }
}
