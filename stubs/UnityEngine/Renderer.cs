// Stand-in for the Unity engine: Renderer (rendering: a plain component).
namespace UnityEngine
{
    public class Renderer : Component { }
}
