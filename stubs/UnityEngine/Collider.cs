// Stand-in for the Unity engine: Collider, a shape of Unity's own physics (plain: it has no extent and is never hit).
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { hitInfo = new RaycastHit(); return false; }
    }
}
