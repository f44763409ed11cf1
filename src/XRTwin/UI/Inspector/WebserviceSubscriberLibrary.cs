/*
 * A library asset holding a serialized list of WebserviceController.NetworkSubscriber values, each
 * wrapped in an item struct, and exposing them read-only through WebserviceSubscribers.
 */
using GARTATRO.XRSuite.UI;
using System.Collections.Generic;
using UnityEngine;
using XRTwin.AppLogic;
using XRTwin.Data.Subscriber;

namespace XRTwin.UI.Inspector
{
    [CreateAssetMenu(fileName = "WebserviceSubscriberLibrary", menuName = "XRTwin/WebserviceSubscriber Library", order = 1)]
    public class WebserviceSubscriberLibrary : Library
    {
        [System.Serializable]
        public struct WebserviceSubscriberItem
        {
            public WebserviceController.NetworkSubscriber m_webserviceSubscriber;
        }

        [SerializeField]
        private List<WebserviceSubscriberItem> m_webserviceSubscribers = null;

        public IEnumerable<WebserviceSubscriberItem> WebserviceSubscribers => m_webserviceSubscribers;
    }
}
