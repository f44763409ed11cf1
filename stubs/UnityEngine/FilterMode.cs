// Stand-in for the Unity engine: FilterMode, how textures are sampled.
namespace UnityEngine
{
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
}
