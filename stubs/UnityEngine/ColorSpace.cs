// Stand-in for the Unity engine: ColorSpace, the colour space of rendering.
namespace UnityEngine
{
    public enum ColorSpace { Uninitialized = -1, Gamma = 0, Linear = 1 }
}
