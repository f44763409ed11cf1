// Stand-in for the Unity engine: Animator (animation is plain: it has no controller, so no layer, and the
// parameters it is given move nothing).
namespace UnityEngine
{
    public class Animator : Behaviour
    {
        public static int StringToHash(string name)
        {
            unchecked
            {
                int h = (int)2166136261;
                foreach (char c in name) h = (h ^ c) * 16777619;
                return h;
            }
        }
        public int GetLayerIndex(string layerName) { return -1; }
        public void SetLayerWeight(int layerIndex, float weight) { }
        public void SetFloat(int id, float value) { }
        public void SetInteger(int id, int value) { }
    }
}
