// Stand-in for the Unity engine: SkinnedMeshRenderer, a renderer of a mesh deformed by bones (nothing is drawn).
namespace UnityEngine
{
    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        public Transform[] bones { get; set; } = new Transform[0];
        public Transform rootBone { get; set; }
    }
}
