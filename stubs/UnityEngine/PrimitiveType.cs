// Stand-in for the Unity engine: the shapes of GameObject.CreatePrimitive.
namespace UnityEngine
{
    public enum PrimitiveType { Sphere = 0, Cylinder = 2, Cube = 3 }
}
