// Stand-in for the Unity engine: AudioClip (audio is plain: a clip holds no samples, only its length in seconds).
namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; internal set; }
    }
}
