// Stand-in for the Unity engine: CapsuleCollider, a shape of Unity's own physics (plain: nothing collides).
namespace UnityEngine
{
    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;
    }
}
