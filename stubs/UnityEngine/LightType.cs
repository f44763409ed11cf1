// Stand-in for the Unity engine: LightType, the kinds of lights.
namespace UnityEngine
{
    public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3 }
}
