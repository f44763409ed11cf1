/*
 * Holds a base URL and sends POST requests to it from a Unity coroutine.
 */
using System.Collections;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

namespace RalmeTor.Core {

    [AddComponentMenu("XDE/Webservice/Xde Web Service")]
    public class XdeWebService : MonoBehaviour {

        public string url;

        /// <summary>
        /// The request goes to url + resource with a UTF-8 body. Errors are only logged, so the
        /// coroutine continues and yields the response text, decoded as ASCII, as its last value.
        /// </summary>
        public IEnumerator SendPost(string resource, string body, string contentType = "application/json") {
            UnityWebRequest www = new UnityWebRequest(url + resource, "POST");
            byte[] bodyRaw = Encoding.UTF8.GetBytes(body);
            www.uploadHandler = (UploadHandler)new UploadHandlerRaw(bodyRaw);
            www.downloadHandler = (DownloadHandler)new DownloadHandlerBuffer();
            www.SetRequestHeader("Content-type", contentType);
            yield return www.SendWebRequest();

            if (www.isNetworkError || www.isHttpError) {
                Debug.LogError(www.error);
            }
            int length = www.downloadedBytes;
            byte[] downloadedData = www.downloadHandler.data;
            string messageRceived = Encoding.ASCII.GetString(downloadedData);
            yield return messageRceived;
        }
    }
}
