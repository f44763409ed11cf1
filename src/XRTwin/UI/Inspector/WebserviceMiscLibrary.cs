/*
 * A library asset holding a serialized list of WebserviceController.NetworkMisc values, each
 * wrapped in an item struct, and exposing them read-only through WebserviceMiscs.
 */
using GARTATRO.XRSuite.UI;
using System.Collections.Generic;
using UnityEngine;
using XRTwin.AppLogic;
using XRTwin.Data.Publisher;

namespace XRTwin.UI.Inspector
{
    [CreateAssetMenu(fileName = "WebserviceMiscLibrary", menuName = "XRTwin/WebserviceMisc Library", order = 1)]
    public class WebserviceMiscLibrary : Library
    {
        [System.Serializable]
        public struct WebserviceMiscItem
        {
            public WebserviceController.NetworkMisc m_webserviceMisc;
        }

        [SerializeField]
        private List<WebserviceMiscItem> m_webserviceMisc = null;

        public IEnumerable<WebserviceMiscItem> WebserviceMiscs => m_webserviceMisc;
    }
}
