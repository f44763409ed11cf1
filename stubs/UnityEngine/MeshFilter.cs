// Stand-in for the Unity engine: MeshFilter, the component holding a GameObject's mesh.
namespace UnityEngine
{
    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }

        /// <summary>Unity gives the object its own copy here; the stand-in hands out the one mesh.</summary>
        public Mesh mesh
        {
            get { if (sharedMesh == null) sharedMesh = new Mesh(); return sharedMesh; }
            set { sharedMesh = value; }
        }
    }
}
