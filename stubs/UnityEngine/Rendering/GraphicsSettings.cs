// Stand-in for the Unity engine: GraphicsSettings and RenderPipelineAsset. No scriptable render pipeline is set: the
// built-in renderer is in use.
namespace UnityEngine.Rendering
{
    public abstract class RenderPipelineAsset : ScriptableObject { }

    public static class GraphicsSettings
    {
        public static RenderPipelineAsset currentRenderPipeline { get { return null; } }
    }
}
