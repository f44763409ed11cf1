using UnityEngine.Serialization;
using UnityEngine;

namespace XdeNetwork {
    /// <summary>
    /// Configuration of the XsmClient
    /// </summary>
    [System.Serializable]
    public class ClientDescription {

        /// <summary>
        /// ConnectionSettings with the server (see <see cref="ConnectionSettings"/>) 
        /// </summary>
        [SerializeField]
        public ConnectionSettings connection;

        /// <summary>
        /// Flags the client as primary
        /// </summary>
        [FormerlySerializedAs("isMaster")]
        public bool isPrimary = true;

        /// <summary>
        /// Name of the executable
        /// </summary>
        public string appName = "unity.exe";

        /// <summary>
        /// Unique identifier in the XsmPeer world
        /// It is a string for legacy reasons
        /// </summary>
        public string id = "primary";

        /// <summary>
        /// Info for the xsmPublish to identify the peer
        /// </summary>
        public string role = "primary";

        /// <summary>
        /// Port used to serve (udp) unity displayPublish
        /// </summary>
        public int unityPort;

        /// <summary>
        /// Port used to communicate with XDE
        /// </summary>
        public int publisherPort;

        /// <summary>
        /// Port used by the frame lock clients
        /// </summary>
        public int frameLockPort;

        /// <summary>
        /// For internal use: will start a server if client=primary
        /// </summary>
        [HideInInspector]
        public bool useEmbeddedServer = false; 
    }
}
