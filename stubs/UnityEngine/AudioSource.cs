// Stand-in for the Unity engine: AudioSource (nothing is heard: a played clip plays for its length, its time advancing
// with the frames, then it stops with its time at the clip's end; Stop rewinds it to 0).
namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        float m_Start, m_Time;
        bool m_Playing;

        public AudioClip clip { get; set; }
        float length { get { return clip != null ? clip.length : 0f; } }
        public float time
        {
            get { return m_Playing ? Mathf.Min(Time.time - m_Start, length) : m_Time; }
            set { m_Time = value; m_Start = Time.time - value; }
        }
        public bool isPlaying { get { return m_Playing && Time.time - m_Start < length; } }
        public void Play() { m_Playing = true; m_Start = Time.time; }
        public void Stop() { m_Playing = false; m_Time = 0f; }
    }
}
