// Stand-in for the Unity engine: AudioListener (audio and animation are plain here).
namespace UnityEngine
{
    public class AudioListener : Behaviour { }
}
