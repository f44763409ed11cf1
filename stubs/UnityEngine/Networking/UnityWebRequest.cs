// Stand-in for the Unity engine: UnityEngine.Networking. A UnityWebRequest is sent over HTTP (System.Net) by
// the frame loop at the next frame; its body and answer go through the upload and download handlers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        readonly Dictionary<string, string> m_Headers = new Dictionary<string, string>();

        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() }; }
        public Result result { get { return !isDone ? Result.InProgress : isNetworkError ? Result.ConnectionError : isHttpError ? Result.ProtocolError : Result.Success; } }

        public string url { get; set; }
        public string method { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError { get { return responseCode >= 400; } }
        public bool isDone { get; private set; }
        public int downloadedBytes { get { return downloadHandler?.data?.Length ?? 0; } }

        public void SetRequestHeader(string name, string value) { m_Headers[name] = value; }

        public UnityWebRequestAsyncOperation SendWebRequest() { return new UnityWebRequestAsyncOperation(Send); }

        void Send()
        {
            try
            {
                // A local path or file URI (Unity reads those too) is read from the disk.
                if (Path.IsPathRooted(url) || url.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
                {
                    downloadHandler?.Receive(File.ReadAllBytes(Path.IsPathRooted(url) ? url : new Uri(url).LocalPath));
                    responseCode = 200; isDone = true;
                    return;
                }
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = method;
                foreach (var h in m_Headers)
                {
                    if (string.Equals(h.Key, "Content-type", StringComparison.OrdinalIgnoreCase)) request.ContentType = h.Value;
                    else request.Headers[h.Key] = h.Value;
                }
                if (uploadHandler != null && uploadHandler.data != null)
                    using (var s = request.GetRequestStream()) s.Write(uploadHandler.data, 0, uploadHandler.data.Length);
                HttpWebResponse response;
                try { response = (HttpWebResponse)request.GetResponse(); }
                catch (WebException e) when (e.Response is HttpWebResponse r) { response = r; error = "HTTP/1.1 " + (int)r.StatusCode + " " + r.StatusDescription; }
                using (response)
                using (var body = new MemoryStream())
                {
                    responseCode = (long)response.StatusCode;
                    response.GetResponseStream().CopyTo(body);
                    downloadHandler?.Receive(body.ToArray());
                }
            }
            catch (Exception e)
            {
                isNetworkError = true;
                error = e.Message;
            }
            isDone = true;
        }

        /// <summary>
        /// Nothing is released here. Unity's Dispose frees the request's native resources and, by
        /// default, its upload and download handlers.
        /// </summary>
        public void Dispose() { }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(Action work) : base(work) { }
    }

    public class UploadHandler
    {
        public byte[] data { get; protected set; }
    }

    public class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }

    public class DownloadHandler
    {
        public byte[] data { get; private set; }
        public string text { get { return data == null ? null : System.Text.Encoding.UTF8.GetString(data); } }
        internal void Receive(byte[] bytes) { data = bytes; }
    }

    public class DownloadHandlerBuffer : DownloadHandler
    {
    }
}
