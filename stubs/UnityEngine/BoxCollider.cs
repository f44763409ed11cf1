// Stand-in for the Unity engine: BoxCollider, a shape of Unity's own physics (plain: nothing collides).
namespace UnityEngine
{
    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
    }
}
