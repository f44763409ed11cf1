/*
 * Owns the connection to the XSM/XDE server for the client described by the injected ClientConfig.
 * Initialize creates the xsm2 client and the XdeClient that wraps it, and loads plugins.
 * TryServerConnection then opens the transport and session, either to a local embedded server or
 * to the configured remote one, and runs the client's init. The server_ok flag, set during
 * connection and by the disconnect and reconnect callbacks, gates property queries, including the
 * repeated ones that Tick re-sends until answered.
 */
using System;
using System.IO;
using System.Linq;
using xde.client;

using System.Threading.Tasks;
using System.Collections.Generic;


using Zenject;

using xsm2;
using almedor.wamp;

using UnityEngine.SceneManagement;

using UnityEngine;
using RalmeTor.Core.Utils;

namespace XdeNetwork
{

    public class PropertyRequest
    {
        public OnPropertyAnswer callback;
        public string topic;

        public float retry_interval;
        /// <summary>
        /// Seconds accumulated since the last try. It starts at 0, so the first ask happens one
        /// full retry_interval after queuing.
        /// </summary>
        public float current_interval;  // how long since we've tried

        public delegate void OnPropertyAnswer(string property, string value);
    }

    /// <summary>
    /// Routes the WAMP library's log messages to the Unity console at matching levels.
    /// </summary>
    public class UnityLogger : almedor.wamp.ILogger
    {
        public void Log(string msg)
        {
            Debug.Log(msg);
        }

        public void LogError(string msg)
        {
            Debug.LogError(msg);
        }

        public void LogWarning(string msg)
        {
            Debug.LogWarning(msg);
        }
    }
    
    public class XsmClient : IInitializable, ITickable, IDisposable // xsm client
    {
        /// <summary>
        /// Handlers return a Task that TryServerConnection waits on while pumping the client. With
        /// several subscribers, invoking the event yields only the last handler's task, so only
        /// that one is waited on.
        /// </summary>
        public delegate Task OnSessionConnectionHandle(ulong id);
        public event OnSessionConnectionHandle OnSessionConnection;

        public delegate Task OnServerConnectionHandle();
        public event OnServerConnectionHandle OnServerConnection;

        public delegate void OnServerFailHandle(string why);
        public event OnServerFailHandle OnServerFail;

        public delegate void OnPeerConnectionHandle();
        public event OnPeerConnectionHandle OnPeerConnection;

        public delegate void OnOperationStartedHandle(string operation);
        public event OnOperationStartedHandle OnOperationStarted;

        public delegate void OnOperationEndedHandle(string operation);
        public event OnOperationEndedHandle OnOperationEnded;

        [Inject] ClientConfig m_config;

        private xsm2.XsmClient m_xsm_client;
        private xde.client.XdeClient m_client;

        public xde.client.XdeClient client => m_client;
        public xsm2.XsmClient xsmClient => m_xsm_client;

        private bool server_ok = false;
        public bool serverOK => server_ok;

        public void Initialize()
        {
            // Without a connection nothing is created, and both clients stay null.
            if(m_config.desc.connection == null)
            {
                Debug.LogError("No connection defined in client settings");
                return;
            }

            string server_address = m_config.desc.connection.location;

            Debug.Log("init client, name=" + m_config.desc.id);

            m_xsm_client = new xsm2.XsmClient(m_config.desc.id);
            m_xsm_client.Logger = new UnityLogger();
            m_client = new xde.client.XdeClient(m_xsm_client);
            

            // callbacks
            m_client.onOperationStarted = (string op) => OnOperationStarted?.Invoke(op);
            m_client.onOperationEnded = (string op) => OnOperationEnded?.Invoke(op);

            // New peers are only logged and then announced through OnPeerConnection.
            m_xsm_client.onNewClient = OnOtherClient;
            m_xsm_client.onServerDisconnection = OnServerDisconnection;
            m_xsm_client.onServerReconnection = OnServerReconnection;

            // loading plugins : 
            // plugin folder contains all the physics plugins
            // also for additional "aspect" plugins
            List<string> plugins = m_client.loadPlugins();

            // Plugins from the assemblies folder are skipped on Android and WebGL, and also when
            // the path is unset or missing; rejected entries are only logged.
            if (Application.platform != RuntimePlatform.Android &&
                Application.platform != RuntimePlatform.WebGLPlayer &&
                !string.IsNullOrEmpty(Assemblies.Path) 
                && Directory.Exists(Assemblies.Path))
            {
                List<string> rejected, assemblies_plugins;
                assemblies_plugins = m_client.LoadPluginsInFolder(Assemblies.Path, out rejected, false);

                if (rejected != null)
                {
                    foreach (var r in rejected)
                    {
                        Debug.LogError(r);
                    }
                }

                plugins.AddRange(assemblies_plugins);
            }

            if (plugins.Count > 0)
            {
                Debug.Log("plugin loaded : " + string.Join(", ", plugins));
            }

        }
        
        public void Dispose()
        {
            if (m_client != null)
                m_client.Dispose();

            if (m_xsm_client != null)
                m_xsm_client.Dispose();
        }

        /// <summary>
        /// Takes two server round trips, one for presence and one for the value. It returns null
        /// both when the server is not up and when the property does not exist.
        /// </summary>
        public async Task<string> GetProperty(string property)
        {
            if (!server_ok)
            {
                return null;
            }

            bool found = await m_client.HAS_PROPERTYAsync(property);
            if (found)
            {
                return await m_client.GET_PROPERTYAsync(property);
            }
            else
                return null;
        }

        /// <summary>
        /// Requests are not merged, so queuing the same property twice gives two entries and two
        /// callbacks. For example, with an interval of 2 and the server up, the first ask goes out
        /// on the first tick after 2 s.
        /// </summary>
        public void SetRepeatedRequest(string property, float interval, PropertyRequest.OnPropertyAnswer callback)
        {
            PropertyRequest req = new PropertyRequest();
            req.topic = property;
            req.retry_interval = interval;
            req.callback = callback;
            repeated_requests.AddLast(req);
        }

        LinkedList<PropertyRequest> repeated_requests = new LinkedList<PropertyRequest>();

        /// <summary>
        /// Asks the server for each queued property once its interval has passed since the last
        /// try; an answered request calls back and leaves the queue.
        /// </summary>
        public void Tick()
        {
            // Iterates a copy because an answer can remove its request from the list during the
            // loop. The interval keeps growing while the server is down, so after reconnection an
            // overdue request is asked on the next tick.
            foreach (PropertyRequest req in repeated_requests.ToList())
            {
                req.current_interval += Time.deltaTime;
                if (server_ok && req.current_interval >= req.retry_interval)
                {
                    req.current_interval = 0;
                    AskProperty(req);
                }
            }
        }

        /// <summary>
        /// Removal also works as a guard: if overlapping asks for the same request both get
        /// answers, only the one that removes it calls back, so each callback fires at most once.
        /// </summary>
        async void AskProperty(PropertyRequest req)
        {
            string value = await GetProperty(req.topic);
            if (value != null && repeated_requests.Remove(req))
                req.callback(req.topic, value);
        }

        DateTime last_failed_log = DateTime.Now;

        public async Task<bool> TryServerConnection()
        {
            if (m_config.desc.connection == null)
                return false;

            try
            {
                Debug.Log("connecting to " 
                    + m_config.desc.connection.serverAddress + ":" 
                    + m_config.desc.connection.serverPort + " from '" 
                    + m_config.desc.connection.location + "'");

                // Only a primary client with the embedded option uses the local server. Every
                // other case goes through the remote branch, which also handles an already
                // existing connection.
                if (m_config.isPrimary && m_config.desc.useEmbeddedServer)
                {
                    if (XsmServer.IsEmbeddedServerAvailable())
                    {
                        if (!m_client.XsmClient.ConnectedToServer)
                        {
                            string realm = "xsm_server";
                            string endpoint = "ws://127.0.0.1:" + m_config.desc.connection.serverPort + "/ws";
                            Debug.Log("embedded endpoint=" + endpoint);
                            if (!m_client.XsmClient.ConnectedToTransport)
                            {
                                var transport = m_client.XsmClient.TransportConnect(endpoint,
                                        m_config.desc.connection.getProxyData(), 
                                        m_config.desc.connection.trustAllCertificates,
                                        true);
                                // Busy-waits by yielding each iteration until the transport
                                // reports connected or ends, with no timeout; a transport that
                                // failed throws here, into the failure report below.
                                while (!m_client.XsmClient.ConnectedToTransport && !transport.IsCompleted)
                                    await Task.Yield();
                                await transport;
                            }
                            Debug.Log("embedded transport connection completed, opening session '" 
                                + m_config.desc.connection.serverRealm + "'");
                            if (!m_client.XsmClient.ConnectedToServer)
                            {
                                var id = m_client.XsmClient.OpenSession(
                                    realm, 
                                    m_config.desc.id, 
                                    m_config.desc.connection.location,
                                    m_config.desc.connection.userName,
                                    m_config.desc.connection.password);
                                // Each wait loop calls Update on the client between yields, so the
                                // client keeps processing while this method waits.
                                while (!id.IsCompleted)
                                {
                                    m_client.XsmClient.Update();
                                    await Task.Yield();
                                }

                                if(OnSessionConnection != null)
                                {
                                    // The session id from OpenSession is handed to subscribers
                                    // before the method waits for the server connection flag.
                                    var t = OnSessionConnection(id.Result.Value);
                                    while (!t.IsCompleted)
                                    {
                                        m_client.XsmClient.Update();
                                        await Task.Yield();
                                    };
                                }

                                while (!m_client.XsmClient.ConnectedToServer)
                                {
                                    m_client.XsmClient.Update();
                                    await Task.Yield();
                                }
                            }
                        }

                        var task = m_client.init();
                        while (!task.IsCompleted)
                        {
                            m_client.XsmClient.Update();
                            await Task.Yield();
                        }
                        // In this branch, server_ok reflects whether init ran to completion.
                        server_ok = task.Status == TaskStatus.RanToCompletion;
                    }
                    else
                    {
                        OnServerFail?.Invoke("embedded server asked but not available");
                        Debug.LogError("embedded server asked but not available");
                        server_ok = false;
                        return false;
                    }
                }
                else // remote server, or has embedded server
                {
                    // A client that is already connected skips transport and session setup and
                    // leaves server_ok unchanged.
                    if (!m_client.XsmClient.ConnectedToServer)
                    {
                        string endpoint = m_config.desc.connection.getServerUri();
                        Debug.Log("endpoint=" + endpoint);
                        var transport = m_client.XsmClient.TransportConnect(endpoint,
                            m_config.desc.connection.getProxyData(),
                            m_config.desc.connection.trustAllCertificates,
                            true);
                        while (!m_client.XsmClient.ConnectedToTransport && !transport.IsCompleted)
                            await Task.Yield(); 
                        await transport;
                        Debug.Log("transport connection completed, opening session '" + m_config.desc.connection.serverRealm + "'");
                        string realm = m_config.desc.connection.serverRealm;
                        var id = m_client.XsmClient.OpenSession(realm,
                                m_config.desc.id, // client name 
                                m_config.desc.connection.location,
                                m_config.desc.connection.userName,
                                m_config.desc.connection.password);
                        while (!(id.IsCompleted))
                        {
                            m_client.XsmClient.Update();
                            await Task.Yield();
                        }

                        Debug.Log("wamp session opened id=" + id.Result.Value.ToString());

                        if(OnSessionConnection != null)
                        {
                            var t = OnSessionConnection(id.Result.Value);
                            while (!t.IsCompleted)
                            {
                                m_client.XsmClient.Update();
                                await Task.Yield();
                            }
                        }
                    
                        Debug.Log("wamp connect completed");

                        // Unlike the other waits, this loop yields without calling Update.
                        while (!m_client.XsmClient.ConnectedToServer)
                        {
                            await Task.Yield();
                        }

                        Debug.Log("connected to physics server");
                        // Here server_ok is set before init runs, and the outcome of init does not
                        // change it.
                        server_ok = true;
                        
                    }
                    else
                    {
                        Debug.Log("Already connected to server");
                    }
                    // Runs whether the connection was made just now or earlier.
                    var task = m_client.init();
                    // wait for schema to be received from the server
                    // as we need to deserialize the messages 
                    // so deserializers in client must be registered
                    while (!task.IsCompleted)
                    {
                        m_client.XsmClient.Update();
                        await Task.Yield();
                    }
                }
                

                if (!server_ok)
                {
                    Debug.LogError(client.RpcError);
                }                
            }
            catch (Exception e)
            {
                // Any exception, such as one from the awaited transport, is reported through
                // OnServerFail and returns false without firing OnServerConnection.
                Debug.LogError("connection to server failed");
                server_ok = false;
                OnServerFail?.Invoke("exception during client init : '" + e.Message + "'");
                Debug.LogError("exception during client init : '" + e.Message +  "', innner exception: '" + e.InnerException?.Message + "'");

                return false;
            }

            // Reached whenever no exception occurred and the embedded server was not missing,
            // including when server_ok ended false after a failed init.
            if(OnServerConnection != null)
            {
                Debug.Log("Firing on server connection");
                await OnServerConnection();
            }

            return server_ok;
        }



        private void OnOtherClient(PeerInfo info)
        {
            Debug.Log("on other client " + info.id);
            OnPeerConnection?.Invoke();
        }

        /// <summary>
        /// The xsm client calls this and OnServerReconnection when the server drops and returns.
        /// While the flag is false, GetProperty returns null and Tick sends no repeated requests.
        /// </summary>
        private void OnServerDisconnection()
        {
            server_ok = false;
        }

        private void OnServerReconnection()
        {
            server_ok = true;
        }
    }

}
