// Stand-in for the Unity engine: MeshCollider, a shape of Unity's own physics (plain: nothing collides).
namespace UnityEngine
{
    public class MeshCollider : Collider
    {
        public bool convex { get; set; }
        public Mesh sharedMesh { get; set; }
    }
}
