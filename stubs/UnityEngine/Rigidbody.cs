// Stand-in for the Unity engine: Rigidbody, a body of Unity's own physics (plain: nothing moves it).
namespace UnityEngine
{
    public class Rigidbody : Component
    {
        public bool isKinematic { get; set; }
    }
}
