// Stand-in for the Unity engine: AudioSource (audio is plain: a sound ends as soon as it is played).
namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float time { get; set; }
        public bool isPlaying { get { return false; } }
        public void Play() { }
        public void Stop() { }
    }
}
