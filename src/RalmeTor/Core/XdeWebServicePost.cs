/*
 * Posts JSON to XdeWebService.url + resource in three ways: Post runs the XdeWebService coroutine
 * on this component, PostHttp uses HttpWebRequest and blocks until the response arrives, and
 * PostHttpAsync does the same with awaited calls. Both HttpWebRequest paths log the response body,
 * and log rather than throw network and malformed-URL errors.
 */
using System.IO;
using System.Net;
using UnityEngine;

namespace RalmeTor.Core {

    [AddComponentMenu("XDE/Webservice/Xde Web Service Post")]
    public class XdeWebServicePost : MonoBehaviour {

        public XdeWebService webservice;
        /// <summary>
        /// Appended to the base URL as is, so a base ending in a slash produces a double slash.
        /// </summary>
        public string resource = "/setTags";

        /// <summary>
        /// Editor Reset hook: takes the XdeWebService from this GameObject.
        /// </summary>
        private void Reset() {
            webservice = GetComponent<XdeWebService>();
        }

        public void Post(string json) {
            // The coroutine runs on this MonoBehaviour, so it stops if this object is disabled or
            // destroyed.
            StartCoroutine(webservice.SendPost(resource, json, "application/json"));
        }

        public void PostHttp(string json) {
            try {
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(webservice.url + resource);
                httpWebRequest.Method = "POST";

                byte[] byteArray = new System.Text.UTF8Encoding().GetBytes(json);

                // ContentLength must be set before GetRequestStream opens the body stream.
                httpWebRequest.ContentLength = byteArray.Length;
                httpWebRequest.ContentType = "application/json";

                using (Stream requestStream = httpWebRequest.GetRequestStream()) {
                    requestStream.Write(byteArray, 0, byteArray.Length);
                }

                using (HttpWebResponse httpResponse = (HttpWebResponse)httpWebRequest.GetResponse()) {
                    var contentLength = httpResponse.ContentLength;

                    using (var streamReader = httpResponse.GetResponseStream()) {
                        var reader = new StreamReader(streamReader, System.Text.Encoding.UTF8);
                        // The log line is prefixed with local time formatted as HH_mm_ss.
                        Debug.Log(System.DateTime.Now.ToString("HH_mm_ss") + " / " + reader.ReadToEnd());
                    }
                }
            } catch (WebException e) {
                Debug.LogError(e.ToString());
            } catch (System.UriFormatException e) {
                Debug.LogError(e.ToString());
            }
        }

        /// <summary>
        /// Stream and response waits are awaited, so the caller is not blocked; the log line has no
        /// time prefix.
        /// </summary>
        public async System.Threading.Tasks.Task PostHttpAsync(string json) {
            try {
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(webservice.url + resource);
                httpWebRequest.Method = "POST";

                var encoding = new System.Text.UTF8Encoding();
                byte[] byteArray = encoding.GetBytes(json);

                httpWebRequest.ContentLength = byteArray.Length;
                httpWebRequest.ContentType = "application/json";

                using (Stream streamWriter = await httpWebRequest.GetRequestStreamAsync()) {
                    streamWriter.Write(byteArray, 0, byteArray.Length);
                }

                HttpWebResponse httpResponse = (HttpWebResponse)await httpWebRequest.GetResponseAsync();
                var contentLength = httpResponse.ContentLength;

                using (var streamReader = httpResponse.GetResponseStream()) {
                    var reader = new StreamReader(streamReader, System.Text.Encoding.UTF8);
                    Debug.Log(reader.ReadToEnd());
                }
            } catch (WebException e) {
                Debug.LogError(e.ToString());
            } catch (System.UriFormatException e) {
                Debug.LogError(e.ToString());
            }
        }
    }
}
