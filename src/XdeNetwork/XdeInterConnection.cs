/*
 * Links a primary with its replicas over ZMQ. The primary binds a ROUTER on a fixed or
 * system-chosen TCP port and publishes "hostname:port" as an XSM property. It then serves replicas
 * from a poller thread: "hello" registers a newcomer, and any other topic is answered from a table
 * of stored replies. The main thread never reads those lists directly; in Tick it drains them over
 * an inproc DEALER/ROUTER pair and raises OnNewReplica, OnReplicaListChanged and
 * OnReplicaSentRequest, and SetAnswer and RemoveAnswer edit the table the same way. A replica
 * polls the XSM property for the endpoint, connects a DEALER, and retries "hello" until it gets an
 * answer. AskPrimary and SignalPrimary are blocking requests with a 500 ms timeout, and any
 * failure tears the socket down and restarts the property polling.
 */
using System.Collections.Generic;
using UnityEngine;
using Zenject;
using ZMQ;
using xde_types_zmq;
using xde;
namespace XdeNetwork
{
    public class XdeInterConnection : IInitializable, System.IDisposable, ITickable
    {
        [Inject] private ClientConfig m_config;
        [Inject] private XdeZMQContext m_context;
        [Inject] private XsmClient m_client;

        /// <summary>
        /// Seconds between hello attempts; retry_time counts up from -retry_interval toward zero.
        /// </summary>
        public float retry_interval = 5;
        private string unity_endpoint = "";

        /// <summary>
        /// On the primary this is true only after the bind and the poller have started; on a
        /// replica it is set when the request socket is created.
        /// </summary>
        private bool active = false;


        /// <summary>
        /// for primary synchro server
        /// </summary>
        private bool updated_replica_list = false;
        /// <summary>
        /// Ids of replicas that sent "hello"; filled on the poller thread and emptied by the
        /// PEERLIST command.
        /// </summary>
        private List<string> newcomers;
        /// <summary>
        /// Topic and client id for each non-hello request the primary handled, kept in arrival
        /// order.
        /// </summary>
        private List<System.Collections.Generic.KeyValuePair<string, string>> requestHandled;
        /// <summary>
        /// Set on the poller thread and read by Tick to decide whether to ask for the handled
        /// request list.
        /// </summary>
        private bool updated_request_list = false;
        /// <summary>
        /// The reply frames stored for each topic; the MultiMessage is sent again for every request
        /// on that topic, and a replaced entry is disposed.
        /// </summary>
        private Dictionary<string, ZMQ.MultiMessage> request_answers;
        private ZMQ.ZMQPoller m_poller;
        private ZMQ.Socket server_response;
        private ZMQ.Socket client_request;
        private ZMQ.Socket internal_response;
        private ZMQ.Socket internal_request;
        /// <summary>
        /// Starts at 0, so the first eligible Tick tries a hello right away.
        /// </summary>
        private float retry_time;

        /// <summary>
        /// for replica synchro client
        /// </summary>
        bool _connectedToPrimary;

        /// <summary>
        /// WELCOME PROTOCOL
        /// </summary>
        public delegate void NewReplicaHandler(string client);
        public delegate void ReplicaListChangeHandler();
        public delegate void ConnectedToPrimaryHandler();
        public delegate void DisconnectedFromPrimaryHandler();
        public delegate void ReplicaRequestHandler(string topic, string client);

        public event NewReplicaHandler OnNewReplica;
        public event ReplicaListChangeHandler OnReplicaListChanged;

        public event ConnectedToPrimaryHandler OnConnectedToPrimary;
        public event DisconnectedFromPrimaryHandler OnDisconnectedFromPrimary;
        public event ReplicaRequestHandler OnReplicaSentRequest;

        /// <summary>
        /// Becomes true only after a hello gets a reply, and false again on any failed exchange
        /// with the primary.
        /// </summary>
        public bool isConnectedToServer { get { return _connectedToPrimary; } }

        const string UNITY_ENDPOINT_PROPERTY = "UNITY_INTER_ENDPOINT";
        bool has_unity_endpoint = false;
        /// <summary>
        /// The port actually bound, which is the configured one or the one the system chose.
        /// </summary>
        int unity_port;

        #region USER REQUEST PROTOCOL
        const int PEERLIST_COMMAND = 1;
        const int EVENTLIST_COMMAND = 2;
        const int SETANSWER_COMMAND = 3;
        const int REMOVEANSWER_COMMAND = 4;
        #endregion


        public void Initialize()
        {
            if (m_config.isPrimary)
            {
                // With no ZMQ context the primary sets up nothing and stays inactive.
                if (m_context.ctx == null) return;
                newcomers = new List<string>();
                requestHandled = new List<KeyValuePair<string, string>>();
                request_answers = new Dictionary<string, MultiMessage>();
                server_response = new ZMQ.Socket(m_context.ctx, ZMQ.Binding.SocketType.ROUTER);
                // This handler runs on the poller's thread, not the Unity main thread.
                server_response.OnReceiveReady += AnswerHELLOREQ;

                // The endpoint is published now if XSM is already connected, and otherwise when it
                // connects; SendUnityEndpoint reads unity_port at the moment it runs.
                if (m_client.serverOK)
                {
                    SendUnityEndpoint();
                }
                else
                {
                    m_client.OnServerConnection += SendUnityEndpoint;
                }

                server_response.Bind("tcp://*:" + (m_config.desc.unityPort == 0 ? "*" : m_config.desc.unityPort.ToString()));
                if (m_config.desc.unityPort == 0)
                {
                    string localEndpoint = server_response.LAST_ENDPOINT;
                    int portIndex = localEndpoint.LastIndexOf(":");
                    unity_port = int.Parse(localEndpoint.Substring(portIndex + 1));
                }
                else
                {
                    unity_port = m_config.desc.unityPort;
                }

                Debug.Log("Unity port bound on port " + unity_port.ToString());

                // A port of 0 here means no usable port came out of the bind, so the welcome
                // socket is released and active stays false, which turns Tick, SetAnswer and
                // RemoveAnswer into no-ops.
                if (unity_port == 0)
                {
                    Debug.LogError("couldn't bind server socket : WELCOME TASK INACTIVE");
                    server_response.Dispose();
                    server_response = null;
                    return;
                }

                // The main thread reaches the poller thread's lists only by sending commands from
                // internal_request to this ROUTER.
                internal_response = new ZMQ.Socket(m_context.ctx, ZMQ.Binding.SocketType.ROUTER);
                internal_response.Bind("inproc://welcome");
                internal_response.OnReceiveReady += AnswerINTREQ;

                internal_request = new ZMQ.Socket(m_context.ctx, ZMQ.Binding.SocketType.DEALER);
                internal_request.Connect("inproc://welcome");

                m_poller = new ZMQ.ZMQPoller(true, m_context.ctx, "inproc://stopwelcome");
                m_poller.timeout = -1;
                m_poller.AddSocket(server_response);
                m_poller.AddSocket(internal_response);
                m_poller.StartPolling();

                active = true;
                return;
            }

            if (m_config.isReplica)
            {
                _connectedToPrimary = false;
                // A replica polls the property every 0.5 s, and GetUnityEndpoint receives each
                // value.
                m_client.SetRepeatedRequest(UNITY_ENDPOINT_PROPERTY, 0.5f, GetUnityEndpoint);
            }

        }

        /// <summary>
        /// RELEASE resources here
        /// </summary>
        public void Dispose()
        {
            // The poller is stopped and joined before the sockets it watches are disposed.
            if (m_poller != null && m_poller.isStarted)
            {
                m_poller.StopAndJoin();
            }
            if(server_response != null)
            {
                server_response.Dispose();
            }
            if (internal_request != null)
            {
                internal_request.Dispose();
            }
            if (internal_response != null)
            {
                internal_response.Dispose();
            }
            if (client_request != null)
            {
                client_request.Dispose();
            }
        }

        /// <summary>
        /// Publishes this machine's name and the bound unity port as the XSM property the replicas
        /// poll.
        /// </summary>
        System.Threading.Tasks.Task SendUnityEndpoint()
        {
            return m_client.client.SET_PROPERTYAsync(UNITY_ENDPOINT_PROPERTY, System.Net.Dns.GetHostName() + ":" + unity_port);
        }

        void GetUnityEndpoint(string property, string endpoint)
        {
            unity_endpoint = endpoint;
            has_unity_endpoint = true;
            CreateRequestSocket();
        }

        void CreateRequestSocket()
        {
            if (has_unity_endpoint)
            {
                client_request = new ZMQ.Socket(m_context.ctx, ZMQ.Binding.SocketType.DEALER);
                // The 500 ms timeout caps how long AskPrimary and SignalPrimary can block the
                // caller.
                client_request.RCV_TIMEOUT = 500;
                client_request.Linger = 500;
                client_request.Connect("tcp://" + unity_endpoint);
                active = true;
            }
        }

        /// <summary>
        /// INTERNAL THREAD : answers the commands sent by the main thread via 
        /// inproc://welcome
        /// (newcomer list, handled request list, registering and removing answers)
        /// </summary>
        /// <param name="socket"></param>
        private void AnswerINTREQ(ZMQ.Socket socket)
        {
            // The ROUTER's identity frame comes first; it is sent back ahead of the reply, which
            // routes the reply to the internal DEALER.
            ZMQ.Message welcomeMessage = ZMQ.Message.Init();
            // The identity frame is echoed before the command is read, so every branch below sends
            // only the body of the reply.
            welcomeMessage.Recv(socket);
            welcomeMessage.Send(socket, ZMQ.Constants.SNDMORE);
            int command = -1;
            xde_int.recv(socket, ref command);
            welcomeMessage.Dispose();
            if (command == PEERLIST_COMMAND)
            {
                // An empty list is answered with one empty frame, which Tick skips because its
                // size is 0.
                if (newcomers.Count == 0)
                {
                    socket.SendEmpty();
                }
                else
                {
                    // Only the last id is sent without SNDMORE, which closes the multipart
                    // message; e.g. with 3 ids the first two carry SNDMORE.
                    int i = 0;
                    int send_opt = ZMQ.Constants.SNDMORE;
                    foreach (string clientid in newcomers)
                    {
                        if (i == newcomers.Count - 1)
                        {
                            send_opt = 0;
                        }
                        i++;
                        socket.Send(clientid, send_opt);
                    }

                    newcomers.Clear();
                }

                // Clearing the flag stops Tick from asking again until another hello arrives.
                updated_replica_list = false;
                return;

            }
            else if (command == EVENTLIST_COMMAND)
            {
                if (requestHandled.Count == 0)
                {
                    socket.SendEmpty();
                }
                else
                {
                    // The pairs are flattened into frames as topic, id, topic, id, and so on.
                    ZMQ.MultiMessage mm = new ZMQ.MultiMessage();
                    foreach (System.Collections.Generic.KeyValuePair<string, string> p in requestHandled)
                    {
                        mm.Add(p.Key);
                        mm.Add(p.Value);
                    }
                    requestHandled.Clear();
                    mm.Send(socket);
                    mm.Dispose();
                }
                updated_request_list = false;
                return;
            }
            else if (command == SETANSWER_COMMAND)
            {
                ZMQ.Message ttopic = ZMQ.Message.Init();
                ttopic.Recv(socket);
                string inTopic = ttopic.DataAsString();
                ZMQ.MultiMessage ans = new ZMQ.MultiMessage();
                // A topic sent with no frames after it stores an empty MultiMessage as its reply.
                bool more = ttopic.More;
                ttopic.Dispose();
                if (more)
                {
                    ans.Read(socket, 0);
                }

                if (request_answers.ContainsKey(inTopic))
                {
                    request_answers[inTopic].Dispose();
                }
                request_answers[inTopic] = ans;
                // SetAnswer blocks until this acknowledgement arrives.
                xde_bool.send(socket, true);
                return;
            }
            else if (command == REMOVEANSWER_COMMAND)
            {
                ZMQ.Message ttopic = ZMQ.Message.Init();
                ttopic.Recv(socket);
                string inTopic = ttopic.DataAsString();
                ttopic.Dispose();
                // Returns true only when the topic existed; an unknown topic, or an unknown
                // command, falls through to the false reply below.
                if (request_answers.ContainsKey(inTopic))
                {
                    request_answers.Remove(inTopic);
                    xde_bool.send(socket, true);
                    return;
                }
            }

            xde_bool.send(socket, false);
        }

        /// <summary>
        /// THREAD PROCESSING
        /// for the synchro server, handle request from the replica
        /// </summary>
        private void AnswerHELLOREQ(Socket socket)
        {
            // The ROUTER's identity frame comes first and is sent back ahead of the reply, which
            // routes the reply to that replica. A replica sends the topic next and its id last, so
            // "clientID" actually holds the request and "nreq" holds the id.
            Message clientID = Message.Init();
            Message nreq = Message.Init();
            clientID.Recv(socket);
            clientID.Send(socket, Socket.SNDMORE);
            clientID.Recv(socket);
            // A request with a single frame after the identity gets an empty reply and is not
            // recorded.
            if (!clientID.More)
            {
                Debug.LogError("mini request");
                socket.SendEmpty();
                clientID.Dispose();
                return;
            }
            nreq.Recv(socket);
            string request = clientID.DataAsString();
            string cid = nreq.DataAsString();
            clientID.Dispose();
            nreq.Dispose();

            // A hello is queued as a newcomer and answered with an empty frame, and it never goes
            // into the handled request list.
            if (request == "hello")
            {
                newcomers.Add(cid);
                updated_replica_list = true;
                socket.SendEmpty();
                Debug.LogWarning("NEW CLIENT");
                return;
            }
            else if (request_answers.ContainsKey(request))
            {
                // A true flag with SNDMORE is followed by the stored frames, so the replica reads
                // a flag and then the answer in one multipart message.
                xde_bool.send(socket, true, true);
                request_answers[request].Send(socket);
            }
            else
            {
                xde_bool.send(socket, false);
            }
            // Every non-hello request is recorded, whether or not it had an answer, so the main
            // thread can react to it.
            requestHandled.Add(new KeyValuePair<string, string>(request, cid));
            updated_request_list = true;
        }

        void SendHello()
        {
            // Any reply at all, even an empty one, counts as being connected.
            MultiMessage mm = AskPrimary("hello");

            if (mm != null)
            {
                if (OnConnectedToPrimary != null)
                {
                    // Handlers run before _connectedToPrimary is set, so isConnectedToServer still
                    // reads false inside them.
                    OnConnectedToPrimary();
                }
                _connectedToPrimary = true;
                UnityEngine.Debug.LogWarning("Connected to server");
                mm.Dispose();
            }
        }

        /// <summary>
        /// Called from AskPrimary and SignalPrimary after a failed exchange with the primary.
        /// </summary>
        void OnNoPrimaryAnswer()
        {
            client_request.Dispose();
            client_request = null;
            // OnDisconnectedFromPrimary is raised only if a hello had succeeded, so failures
            // before that stay silent.
            if (_connectedToPrimary)
            {
                UnityEngine.Debug.LogWarning("Lost comm with server");
                if (OnDisconnectedFromPrimary != null)
                {
                    OnDisconnectedFromPrimary();
                }
            }
            // Resetting the timer makes the next hello wait a full retry_interval.
            retry_time = -retry_interval;
            has_unity_endpoint = false;
            // Property polling restarts every 3 s, and a new request socket is built only when an
            // endpoint comes in.
            m_client.SetRepeatedRequest(UNITY_ENDPOINT_PROPERTY, 3, GetUnityEndpoint);
            _connectedToPrimary = false;
        }

        public bool CheckServer()
        {
            return SignalPrimary("check");
        }

        public void Tick()
        {
            // REPLICA : check the connection to the primary
            if (m_config.isReplica)
            {
                // Hellos are tried only while not connected and while the XSM server is reachable;
                // e.g. with retry_interval 5 the first try happens on the first such Tick, then
                // about every 5 s.
                if (!_connectedToPrimary && m_client.serverOK)
                {
                    retry_time += Time.deltaTime;
                    if (retry_time >= 0)
                    {
                        retry_time = -retry_interval;
                        if (has_unity_endpoint)
                        {
                            SendHello();
                        }
                    }
                }
            }
            // PRIMARY : check the welcoming protocol
            else if (active)
            {
                if (updated_replica_list)
                {
                    // This receive blocks on the main thread until the poller thread replies.
                    internal_request.Send(PEERLIST_COMMAND);

                    bool receiving = true;
                    List<string> clients = new List<string>();
                    while (receiving)
                    {
                        Message clientID = Message.Init();
                        clientID.Recv(internal_request);
                        // Frames are read until More is false, so all ids in the reply are taken.
                        receiving = clientID.More;
                        if (clientID.Size > 0)
                        {
                            string clid = clientID.DataAsString();
                            Debug.LogWarning("hello " + clid);
                            clients.Add(clid);
                        }
                        clientID.Dispose();
                    }
                    if (clients.Count > 0)
                    {
                        if (OnNewReplica != null)
                        {
                            foreach (string clid in clients)
                            {
                                OnNewReplica(clid);
                            }
                        }
                        OnReplicaListChanged?.Invoke();
                    }
                }

                // The list is fetched only if someone handles OnReplicaSentRequest; until then the
                // pairs keep building up on the poller side.
                if (updated_request_list && OnReplicaSentRequest != null)
                {
                    internal_request.Send(EVENTLIST_COMMAND);
                    ZMQ.MultiMessage mm = new ZMQ.MultiMessage();
                    mm.Read(internal_request, 0);
                    // An empty reply is one frame, so more than one means pairs; e.g. 4 frames
                    // give 2 events.
                    if (mm.Count > 1)
                    {
                        for (int i = 0; i < mm.Count / 2; i++)
                        {
                            string topic = mm[2 * i].DataAsString();
                            string cid = mm[2 * i + 1].DataAsString();
                            OnReplicaSentRequest(topic, cid);
                        }
                    }
                    mm.Dispose();
                }


            }

        }

        /// <summary>
        /// Only a replica with a socket sends anything. The reply's first frame is a bool, and only
        /// when it is true are the remaining frames read into the result. A false answer returns an
        /// empty MultiMessage, while no socket or a timeout returns null. The caller disposes the
        /// result.
        /// </summary>
        public ZMQ.MultiMessage AskPrimary(string topic)
        {
            if (m_config.isReplica && client_request != null)
            {
                client_request.Send(topic, ZMQ.Constants.SNDMORE);
                UnityEngine.Debug.Log(m_config.desc.id);
                client_request.Send(m_config.desc.id);
                ZMQ.MultiMessage mm = new ZMQ.MultiMessage();
                try
                {
                    bool answer = false;
                    xde_bool.recv(client_request, ref answer);
                    if (answer)
                    {
                        mm.Read(client_request, 0);
                    }
                    return mm;
                }
                catch (ZMQ.ZMQException)
                {
                    UnityEngine.Debug.LogWarning("no answer from primary");
                    OnNoPrimaryAnswer();
                }

            }
            return null;
        }

        /// <summary>
        /// Reads and throws away every reply frame; it returns true if any reply arrived within the
        /// timeout, whatever it contained.
        /// </summary>
        public bool SignalPrimary(string topic)
        {
            if (m_config.isReplica && client_request != null)
            {
                client_request.Send(topic, ZMQ.Constants.SNDMORE);
                client_request.Send(m_config.desc.id);
                bool receiving = true;
                try
                {
                    while (receiving)
                    {
                        ZMQ.Message mm = ZMQ.Message.Init();
                        mm.Recv(client_request, 0);
                        receiving = mm.More;
                        mm.Dispose();
                    }
                    return true;
                }
                catch (ZMQ.ZMQException)
                {
                    UnityEngine.Debug.LogWarning("no answer from primary");
                    OnNoPrimaryAnswer();
                }

            }
            return false;
        }

        /// <summary>
        /// At least one answer frame is required; the frames are handed to the poller thread and
        /// this call blocks until it acknowledges them.
        /// </summary>
        public void SetAnswer(string topic, ZMQ.MultiMessage answer)
        {
            if (answer.Count < 1)
            {
                UnityEngine.Debug.LogError("short multi message");
                return;
            }
            if (!active) return;
            if (m_config.isPrimary)
            {
                internal_request.Send(SETANSWER_COMMAND, ZMQ.Constants.SNDMORE);
                internal_request.Send(topic, ZMQ.Constants.SNDMORE);
                answer.Send(internal_request);
                bool validated = false;
                xde_bool.recv(internal_request, ref validated);
                if (!validated)
                {
                    UnityEngine.Debug.LogError("couldn't register answer");
                }
            }
        }

        /// <summary>
        /// Blocks until the poller thread replies, and logs an error if the topic was not
        /// registered.
        /// </summary>
        public void RemoveAnswer(string topic)
        {
            if (!active) return;
            if (m_config.isPrimary)
            {
                internal_request.Send(REMOVEANSWER_COMMAND, ZMQ.Constants.SNDMORE);
                internal_request.Send(topic);
                bool validated = false;
                xde_bool.recv(internal_request, ref validated);
                if (!validated)
                {
                    UnityEngine.Debug.LogError("couldn't unregister answer");
                }
            }

        }

    }
}
