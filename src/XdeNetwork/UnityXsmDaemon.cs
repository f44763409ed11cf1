/*
 * Describes how remote app replicas are launched, and sends plain-text commands to a daemon
 * listening on each machine. NetworkSettings is a ScriptableObject loaded from Resources that
 * holds the daemon port, the replica list and the shared and app folders. RemoteCommand builds
 * start, stop and copy command strings and delivers each one over a fresh TCP connection without
 * waiting for a reply.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace XdeNetwork {
    /// <summary>
    /// Per-replica launch settings; StartReplicaCommand turns these fields into command-line
    /// options for the launched app.
    /// </summary>
    [Serializable]
    public class ReplicaDescription {
        public void FillFromSDesc(SlaveDescription sd) {
            id = sd.id;
            role = sd.role;
            address = sd.address;
            location = sd.location;
            serverRealm = sd.serverRealm;
            useWebSocket = sd.useWebSocket;
            active = sd.active;
            appname = sd.appname;
            extraParams = sd.extraParams;
        }
        // the id of the client to launch
        public string id = "client";
        public string role = "client";
        public string address = "127.0.0.1";
        public string location = "LAN";
        public string serverRealm = "xsm";
        public bool useWebSocket = true;
        public bool active = true;
        // app_name and app_folder are for the platform these slaves will spawn the app onto. 
        public string appname = "";
        public string extraParams = "";

    }
    [Serializable]
    public class NetworkSettings : ScriptableObject
    {
        public int daemon_port = 9997;
        /// <summary>
        /// Serialized but private: only ConvertDescriptions reads it, moving its entries into
        /// replicas.
        /// </summary>
        [SerializeField]
        private List<SlaveDescription> slaves = new List<SlaveDescription>();
        public List<ReplicaDescription> replicas = new List<ReplicaDescription>();

        // this is where apps are
        public string shared_folder_path = "T:/";

        public string app_folder = "test";
        public ConnectionSettings connection;
        // warn : this should be IL2CPP and NOT CSHARP conventions
        public static string fname
        {
            get { return "XsmNetworkSettings"; }
        }

        public static string path
        {
            get
            {
                // concat breaks on android :(
                // also I can't get the wanted string to work so only .asset there.
                return "Assets/Resources/" + fname + ".asset";
            }
        }
        /// <summary>
        /// Migrates only when slaves has entries and replicas is empty, then clears slaves so a
        /// second call does nothing; if both lists have entries, neither changes.
        /// </summary>
        public void ConvertDescriptions()
        {
            if (slaves.Count > 0 && replicas.Count == 0)
            {
                foreach (SlaveDescription s in slaves)
                {
                    ReplicaDescription rdesc = new ReplicaDescription();
                    rdesc.FillFromSDesc(s);
                    replicas.Add(rdesc);
                }
                slaves.Clear();
            }
        }

        // at runtime :locate the file
        public static NetworkSettings getNetworkSettings()
        {
            NetworkSettings ns = Resources.Load<NetworkSettings>(fname);
            if (ns != null)
            {
                return ns;
            }
            // The fallback is a new in-memory instance with field defaults and is not saved as an
            // asset, so each call made while the asset is missing returns a different object.
            ns = CreateInstance<NetworkSettings>();
            Debug.LogWarning("Please edit the 'XsmNetworkSettingsSettings' file in resources folder", ns);

            return ns;
        }


    }
    public class RemoteCommand
    {
        /// <summary>
        /// Opens one TCP connection per command, sends the ASCII bytes and closes without reading a
        /// reply. The address must be a numeric IP literal because it is parsed, not resolved
        /// through DNS.
        /// </summary>
        public static void RemoteCall(string command, string address, int port)
        {
            try
            { 
                IPAddress ipAdress = IPAddress.Parse(address);
                Socket tmpsocket = new Socket(ipAdress.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                IPEndPoint localEndPoint = new IPEndPoint(ipAdress, port);
                tmpsocket.NoDelay = false;
                tmpsocket.Connect(localEndPoint);

                byte[] str = System.Text.Encoding.ASCII.GetBytes(command);
                tmpsocket.Send(str);
                tmpsocket.Close();
            }


            catch (SocketException)
            {
                // Only socket errors are caught and logged; the caller gets no sign that the
                // command failed.
                Debug.LogError("oops daemon couldn't be contacted, we need more sacrifices");
            }
        }

        private static string StartReplicaCommand(ReplicaDescription sd, string app_name,                          string app_folder, string server_address, int server_port, bool popup)
        {
            string app_path = EscapePath(System.IO.Path.Combine(app_folder, app_name));
            string command = "start="+ app_path;
            command += " -replica";
            if (popup) {
                command += " -popupwindow";
            }
            command += " -server=" + server_address + ":" + server_port;
            command += " -id=" + sd.id;
            command += " -role=" + sd.role;
            command += " -address=" + sd.address;
            if (sd.useWebSocket) {
                command += " -ws ";
            }

            command += " -location=" + sd.location;
            command += " -realm=" + sd.serverRealm;
            // Extra parameters are appended verbatim after one space, so one string can hold
            // several options; an empty string adds nothing.
            if (sd.extraParams.Length > 0) {
                command += " " + sd.extraParams;
            }
            return command;
        }

        private static string KillReplicaCommand(string app_name)
        {
            return  "stop="+ app_name;
        }

        private static string EscapePath(string path) {
            return path;
        }

        /// <summary>
        /// The bool is formatted by ToString, so erasePrevious true yields e.g. "start=CopyData.bat
        /// src dest True".
        /// </summary>
        private static string CopyClientCommand(string src, string dest, bool erasePrevious) {
            return "start=CopyData.bat "+EscapePath(src)+" "+EscapePath(dest)+" "+erasePrevious;
        }

        /// <summary>
        /// The command goes to the replica's own address on daemon_port, so the daemon on that
        /// machine starts the app there.
        /// </summary>
        public static void RemoteLaunch(ReplicaDescription sd, int daemon_port, string app_name, string app_folder, string server_address, int server_port, bool popup) {
            RemoteCall(StartReplicaCommand(sd, app_name, app_folder, server_address, server_port, popup), sd.address, daemon_port);
        }
        public static void RemoteKill(string dest_adress, int daemon_port, string app_name)
        {
            RemoteCall(KillReplicaCommand(app_name), dest_adress, daemon_port);
        }
        
        /// <summary>
        /// Copies from shared_folder combined with app_folder into app_folder alone, e.g. shared
        /// "T:/" and app_folder "test" give source T:/test and destination test.
        /// </summary>
        public static void RemoteCopy(string dest_adress, int daemon_port, string app_folder, string shared_folder, 
                                      bool erase) {
            RemoteCall(CopyClientCommand(System.IO.Path.Combine(shared_folder, app_folder),  app_folder, erase), 
                dest_adress, daemon_port);
        }

    }

}
