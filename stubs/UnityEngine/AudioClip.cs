// Stand-in for the Unity engine: AudioClip (audio is plain: a clip holds no samples).
namespace UnityEngine
{
    public class AudioClip : Object { }
}
