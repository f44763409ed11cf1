// Stand-in for the Unity engine: UnityWebRequestMultimedia and DownloadHandlerAudioClip. The file is
// fetched like any request; audio is plain, so the clip made from it holds no samples, only its length (a WAV
// file's, from its header: the size of its data at its byte rate).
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
        public AudioClip audioClip { get { return data == null ? null : new AudioClip { name = System.IO.Path.GetFileNameWithoutExtension(m_Uri), length = WavLength(data) }; } }

        // the RIFF file's chunks: "fmt " holds the byte rate (8 bytes in), "data" the samples (those in the file);
        // 0 for another file
        static float WavLength(byte[] p_data)
        {
            if (p_data.Length < 12 || System.Text.Encoding.ASCII.GetString(p_data, 0, 4) != "RIFF") return 0f;
            int byteRate = 0;
            for (int i = 12; i + 8 <= p_data.Length; )
            {
                string id = System.Text.Encoding.ASCII.GetString(p_data, i, 4);
                uint size = System.BitConverter.ToUInt32(p_data, i + 4);
                if (id == "fmt " && i + 20 <= p_data.Length) byteRate = System.BitConverter.ToInt32(p_data, i + 16);
                if (id == "data") return byteRate > 0 ? System.Math.Min(size, p_data.Length - i - 8) / (float)byteRate : 0f;
                i = (int)System.Math.Min(i + 8L + size + (size & 1), p_data.Length);
            }
            return 0f;
        }

        public static AudioClip GetContent(UnityWebRequest www) { return (www.downloadHandler as DownloadHandlerAudioClip)?.audioClip; }
    }
}
