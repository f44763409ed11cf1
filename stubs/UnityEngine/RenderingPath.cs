// Stand-in for the Unity engine: RenderingPath, a camera's rendering path (nothing is drawn).
namespace UnityEngine
{
    public enum RenderingPath { UsePlayerSettings = -1, VertexLit = 0, Forward = 1, DeferredLighting = 2, DeferredShading = 3 }
}
