// Stand-in for the Unity engine: the UnityEngine.Rendering enums the code uses (rendering is plain).
namespace UnityEngine.Rendering
{
    public enum IndexFormat { UInt16 = 0, UInt32 = 1 }
    public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
}
