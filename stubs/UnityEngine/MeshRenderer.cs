// Stand-in for the Unity engine: MeshRenderer (rendering: a plain component).
namespace UnityEngine
{
    public class MeshRenderer : Renderer { }
}
