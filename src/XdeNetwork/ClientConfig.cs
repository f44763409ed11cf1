using System.IO;
using UnityEngine;

namespace XdeNetwork {
    
    /// <summary>
    /// Holds configuration data for the XSM client
    /// Settings are read in the following order:
    ///
    /// 1. Values are read from the XsmClientSettings asset <see cref="XsmClientSettings"/>
    /// 2. When a lobby is present in the scene, it overwrites the values read in 1.
    /// 3. Only outside the editor, parameters are read from command line as such:
    ///    [appname.exe] -id=<peerID> -role=<contentrole> -unityPort=<port> -framelockPort=<port> -publisherPort=<port>
    ///    with the following:
    ///        <peerID>: The unique identifier for that peer, or "primary" if the peer is primary
    ///        <contentrole>: The shared content role for that peer, or the same as peerID if the peer is primary
    ///        <port>: A port number ( a different port for each peer );
    /// 
    /// The XsmClientSettings asset can be edited from the inspector directly, or by the menu: XDE/Settings/XSM Client Settings
    ///
    /// </summary>
    public class ClientConfig  {

        /// <summary>
        /// Returns true if the app is the primary client ( or master of a distributed simulation PI/Slaves )
        /// </summary>
        /// <value><c>true</c> if master; otherwise, <c>false</c>.</value>
        public bool isPrimary { get { return desc.isPrimary; } }

        /// <summary>
        /// Depreciated
        /// </summary>
        [System.Obsolete("use isPrimay")]
        public bool isMaster { get { return isPrimary; } }

        /// <summary>
        /// Returns true if the app is a replica client ( or a slave in a distributed simulation PI/Slaves )
        /// </summary>
        /// <value><c>true</c> if this instance is a replica; otherwise, <c>false</c>.</value>
        public bool isReplica { get { return !desc.isPrimary; } }

        /// <summary>
        /// Depreciated
        /// </summary>
        [System.Obsolete("use isReplica")]
        public bool isSlave { get { return isReplica; } }

        /// <summary>
        /// The description of the XSM client
        /// </summary>
        public ClientDescription desc = new ClientDescription();

        /// <summary>
        /// Sets the description of the XSM client
        /// 1 - Settings from Resource/XsmClientSettings are loaded
        /// 2 - Settings from scene XsmLobby are loaded ( override 1 )
        /// 3 - Settings from command line are loaded outside the editor ( override 2 )
        /// </summary>
        public ClientConfig() {

            // The order sets precedence: the settings asset, then the lobby, then the command
            // line, each overwriting the one before.
            GetSettings ();

            // Command-line arguments are ignored in the editor, where they would be the editor's
            // own arguments.
            if (!Application.isEditor) {
                GetArgs ();
            } 
        }

        /// <summary>
        /// Gets the settings from ClientSettings
        /// </summary>
        public void GetSettings () {
            
            ClientSettings settings = ClientSettings.getClientSettings ();

            // Fields are copied one by one so that editing desc does not write back into the
            // settings asset; connection is still a shared reference, so changes to it reach the
            // asset.
            desc.isPrimary = settings.desc.isPrimary;
            desc.appName = settings.desc.appName;
            desc.id = settings.desc.id;
            desc.role = settings.desc.role;
            desc.connection = settings.desc.connection;
            desc.useEmbeddedServer = settings.desc.useEmbeddedServer;
            desc.unityPort = settings.desc.unityPort;
            desc.frameLockPort = settings.desc.frameLockPort;
            desc.publisherPort = settings.desc.publisherPort;

            // An embedded server is only allowed on a primary, so it is turned off for a replica
            // before any lobby override.
            if (isReplica && desc.useEmbeddedServer) {
                
                Debug.Log ("cannot use embedded server on replica - disabling embedded server");
                desc.useEmbeddedServer = false;
            }

            // Now get settings from lobby if there is one
            XdeLobby[] lobbies = GameObject.FindObjectsOfType<XdeLobby> ();

            // When several lobbies exist, only the first returned by FindObjectsOfType is used.
            if (lobbies.Length > 0) {
                
                Debug.Log ("using settings from lobby");
                lobbies [0].FillDescription (desc);
            } else {
                
                Debug.Log ("no lobby settings found");
            }

            // An empty role falls back to the id, which matches the primary's convention of role
            // equal to id; this runs after the lobby has had its say.
            if (desc.role == "") {
                // This check runs before GetArgs, so a -id argument without -role leaves the role
                // taken from the asset or lobby.
                desc.role = desc.id;
            }
        }

        /// <summary>
        /// Gets the command line arguments
        /// </summary>
        public void GetArgs () {

            string[] args = System.Environment.GetCommandLineArgs ();

            if (args == null) {
                desc.appName = "xsm";
                return;
            }

            // The first argument is the executable path; only its file name is kept.
            desc.appName = Path.GetFileName (args [0]);

            // Arguments are matched by prefix in this order, so a later duplicate overwrites an
            // earlier one.
            foreach (string arg in args) {

                if (arg.StartsWith ("-replica")) {
                    
                    desc.isPrimary = false;

                } else if (arg.StartsWith ("-primary")) {
                    
                    desc.isPrimary = true;

                } else if (arg.StartsWith ("-server")) {

                    // The -server value must look like host:port after the "=", for example
                    // -server=host:5555 gives the host and 5555.
                    int st = arg.IndexOf ("=");
                    int col = arg.IndexOf (":");

                    desc.connection.serverAddress = arg.Substring (st + 1, col - st - 1);
                    // int.Parse throws on a non-numeric port, and this exception propagates out of
                    // the constructor.
                    desc.connection.serverPort = int.Parse (arg.Substring (col + 1));

                } else if (arg.StartsWith ("-proxy")) {

                    int st = arg.IndexOf ("=");
                    desc.connection.proxyAddress = arg.Substring (st + 1);

                } else if (arg.StartsWith ("-realm")) {

                    int st = arg.IndexOf ("=");
                    desc.connection.serverRealm = arg.Substring (st + 1);

                } else if (arg.StartsWith ("-secure")) {

                    desc.connection.useWss = true;

                } else if (arg.StartsWith ("-trust")) {

                    desc.connection.trustAllCertificates = true;

                } else if (arg.StartsWith ("-location")) {
                    
                    int st = arg.IndexOf("=");
                    desc.connection.location = arg.Substring(st+1);

                } else if (arg.StartsWith ("-id")) {

                    // Without an "=", IndexOf returns -1 and Substring(0) keeps the whole
                    // argument, flag included.
                    int st = arg.IndexOf ("=");
                    desc.id = arg.Substring (st + 1);

                } else if (arg.StartsWith ("-role")) {

                    int st = arg.IndexOf ("=");
                    desc.role = arg.Substring (st + 1);

                } else if (arg.StartsWith ("-unityPort")) {

                    int st = arg.IndexOf ("=");
                    // Port values must be integers; bad text throws FormatException.
                    desc.unityPort = int.Parse(arg.Substring (st + 1));

                } else if (arg.StartsWith ("-publisherPort")) {

                    int st = arg.IndexOf ("=");
                    desc.publisherPort = int.Parse(arg.Substring (st + 1));

                } else if (arg.StartsWith ("-framelockPort")) {

                    int st = arg.IndexOf ("=");
                    desc.frameLockPort = int.Parse(arg.Substring (st + 1));

                }
            }
        }
    }
}
