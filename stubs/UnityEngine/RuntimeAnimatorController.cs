// Stand-in for the Unity engine: the animation controller asset an Animator plays (a data holder).
namespace UnityEngine
{
    public class RuntimeAnimatorController : Object { }
}
