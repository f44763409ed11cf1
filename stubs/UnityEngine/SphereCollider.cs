// Stand-in for the Unity engine: SphereCollider, a shape of Unity's own physics (plain: nothing collides).
namespace UnityEngine
{
    public class SphereCollider : Collider { }
}
