// Stand-in for the Unity engine: CombineInstance, one mesh's submesh and the matrix that places it, as Mesh.CombineMeshes takes them.
namespace UnityEngine
{
    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public int subMeshIndex { get; set; }
        public Matrix4x4 transform { get; set; }
    }
}
