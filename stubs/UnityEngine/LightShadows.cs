// Stand-in for the Unity engine: LightShadows, the shadows a light casts (nothing is drawn).
namespace UnityEngine
{
    public enum LightShadows { None = 0, Hard = 1, Soft = 2 }
}
