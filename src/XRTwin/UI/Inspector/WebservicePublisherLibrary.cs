/*
 * A library asset holding a serialized list of WebserviceController.NetworkPublisher values, each
 * wrapped in an item struct, and exposing them read-only through WebservicePublishers.
 */
using GARTATRO.XRSuite.UI;
using System.Collections.Generic;
using UnityEngine;
using XRTwin.AppLogic;
using XRTwin.Data.Publisher;

namespace XRTwin.UI.Inspector
{
    [CreateAssetMenu(fileName = "WebservicePublisherLibrary", menuName = "XRTwin/WebservicePublisher Library", order = 1)]
    public class WebservicePublisherLibrary : Library
    {
        [System.Serializable]
        public struct WebservicePublisherItem
        {
            public WebserviceController.NetworkPublisher m_webservicePublisher;
        }

        [SerializeField]
        private List<WebservicePublisherItem> m_webservicePublisher = null;

        public IEnumerable<WebservicePublisherItem> WebservicePublishers => m_webservicePublisher;
    }
}
