// Stand-in for the Unity engine: MeshFilter (rendering: a plain component).
namespace UnityEngine
{
    public class MeshFilter : Component { }
}
