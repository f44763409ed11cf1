// Stand-in for the Unity engine: UnityWebRequestMultimedia and DownloadHandlerAudioClip. The file is
// fetched like any request; audio is plain, so the clip made from it holds no samples.
namespace UnityEngine.Networking
{
    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType)
        {
            return new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerAudioClip(uri, audioType) };
        }
    }

    public class DownloadHandlerAudioClip : DownloadHandler
    {
        readonly string m_Uri;
        public DownloadHandlerAudioClip(string uri, AudioType audioType) { m_Uri = uri; }

        /// <summary>The clip of a finished download, null when nothing was received.</summary>
        public AudioClip audioClip { get { return data == null ? null : new AudioClip { name = System.IO.Path.GetFileNameWithoutExtension(m_Uri) }; } }

        public static AudioClip GetContent(UnityWebRequest www) { return (www.downloadHandler as DownloadHandlerAudioClip)?.audioClip; }
    }
}
