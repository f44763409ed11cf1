using UnityEngine;

namespace XdeNetwork {

    /// <summary>
    /// Settings defining how the client will connect to the XSM
    /// Most parameters are obvious
    /// the Wamp authentication parameters are not implemented (in 2015)
    /// 
    /// This can be created from the menu: XDE/XsmConnection
    /// 
    /// The Xsm application server as of 'wamp_router'
    /// Port is typically 5555
    /// 
    /// Realm is similar to a database name: it identifies a list of clients, 
    ///  each realm in a separate 'domain' in the message broker 'crossbar'
    /// 
    /// User/Password is (if needed) for the server.
    /// </summary>
    [System.Serializable]
    [CreateAssetMenu (fileName = "XsmConnection", menuName = "XDE/XsmConnection", order = 1)]
    public class ConnectionSettings : ScriptableObject {
        
        /// <summary>
        /// The Wamp realm on the XSM server
        /// </summary>
        [Header("XSM Connection")]
        [Tooltip ("WAMP realm we want to connect to")]
        public string serverRealm = "xsm";

        /// <summary>
        /// The address of the XSM server
        /// IP address or DNS name
        /// </summary>
        [Tooltip("Ip address or name of server")]
        public string serverAddress = "localhost";

        /// <summary>
        /// The port used by the XSM server
        /// </summary>
        [Tooltip("TCP port of server")]
        public int serverPort = 5555;

        /// <summary>
        /// The location of the peer
        /// </summary>
        [Tooltip("Location of the peer (WAN mode)")]
        public string location = "LAN";

        /// <summary>
        /// Indicates whether we use secure sockets
        /// </summary>
        [Header("WSS")]
        [Tooltip ("Use encrypted connection")]
        public bool useWss = false;

        /// <summary>
        /// When using wss but the server has a self signed certificate
        /// </summary>
        [Tooltip ("Disable server certificate verification")]
        public bool trustAllCertificates = false;

        /// <summary>
        /// Turns the user input parameters into an URI usable by the client 
        /// </summary>
        public string getServerUri() {

            string uri = "ws://";

            if (useWss) {
                uri = "wss://";
            }

            return uri + serverAddress + ":" + serverPort.ToString() + "/ws";
        }

        /// <summary>
        /// Gets the endpoint.
        /// </summary>
        public string getEndpoint() {
            return serverRealm + "@" + getServerUri();
        }

        /// <summary>
        /// Gets the proxy settings
        /// </summary>
        public network.ProxyData getProxyData() {
            
            // The proxy fields are copied as they stand; an empty proxyAddress is passed on
            // unchanged.
            return new network.ProxyData() {
                address = proxyAddress,
                port = proxyPort,
                user = proxyUser,
                password = proxyPassword
            };
        }

        /// <summary>
        /// Header attributes apply to the field that follows, so these headers group the proxy and
        /// authentication fields in the inspector.
        /// </summary>
        [Header("Http proxy")]
        /// <summary>
        /// For internal use
        /// </summary>
        [Tooltip ("HTTP proxy address")]
        public string proxyAddress = "";

        /// <summary>
        /// For internal use
        /// </summary>
        public int proxyPort = 3128;

        /// <summary>
        /// For internal use
        /// </summary>
        public string proxyUser = "";

        /// <summary>
        /// For interrnal use
        /// </summary>
        public string proxyPassword = "";

        /// <summary>
        /// userName and password are only stored here; nothing in this file reads them.
        /// </summary>
        [Header("Wamp authentication")]
        /// <summary>
        /// Obsolete (2015) - not appplicable at the time of writing
        /// </summary>
        [Tooltip ("(optional) Wamp User Name")]
        public string userName = "";

        /// <summary>
        /// Obsolete (2015) - not appplicable at the time of writing
        /// </summary>
        [Tooltip ("(optional) Wamp Password")]
        public string password = "";
    }
}
