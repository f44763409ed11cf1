// Stand-in for the Unity engine: UnityEngine.Video. A VideoPlayer holds its clip or URL and its playing state; there is
// no decoder, so a clip has no frames: Prepare (or Play or Pause of a player not prepared) completes on the next frame
// and a played clip reaches its end on the next frame (loopPointReached), then stops unless it loops. It is a
// MonoBehaviour here so it can run that coroutine.
namespace UnityEngine.Video
{
    public class VideoClip : Object
    {
        public string originalPath { get; set; } = string.Empty;
        public ulong frameCount { get { return 0; } }
        public double length { get { return 0; } }
    }

    public enum VideoSource { VideoClip = 0, Url = 1 }

    public class VideoPlayer : MonoBehaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        bool m_Preparing;
        Coroutine m_Run;

        public event EventHandler prepareCompleted;
        public event EventHandler loopPointReached;

        public VideoSource source { get; set; }
        public VideoClip clip { get; set; }
        public string url { get; set; } = string.Empty;
        public bool playOnAwake { get; set; } = true;
        public bool isLooping { get; set; }
        public bool isPlaying { get; private set; }
        public bool isPaused { get; private set; }
        public bool isPrepared { get; private set; }
        public long frame { get; set; } = -1;
        public ulong frameCount { get { return clip != null ? clip.frameCount : 0; } }

        public void Prepare() { if (!isPrepared) m_Preparing = true; Run(); }
        public void Play() { isPlaying = true; isPaused = false; if (!isPrepared) m_Preparing = true; Run(); }
        public void Pause() { isPlaying = false; isPaused = true; if (!isPrepared) m_Preparing = true; Run(); }
        public void Stop() { isPlaying = false; isPaused = false; isPrepared = false; frame = -1; }

        // each call runs it anew: the run of a player whose object was deactivated meanwhile was stopped with it
        void Run() { if (m_Run != null) StopCoroutine(m_Run); m_Run = StartCoroutine(Advance()); }

        System.Collections.IEnumerator Advance()
        {
            while (m_Preparing || isPlaying)
            {
                yield return null;
                Step();
            }
            m_Run = null;
        }

        void Step()
        {
            if (m_Preparing)
            {
                m_Preparing = false;
                isPrepared = true;
                frame = 0;
                prepareCompleted?.Invoke(this);
            }
            else if (isPlaying && (ulong)System.Math.Max(0, frame) >= frameCount)
            {
                if (!isLooping) isPlaying = false;
                frame = 0;
                loopPointReached?.Invoke(this);
            }
        }
    }
}
