// Stand-in for the Unity package Unity.Netcode (Netcode for GameObjects): NetworkManager. There are no sessions across
// machines: StartHost runs a host in this process (server and local client 0) and spawns the scene's NetworkObjects;
// StartClient finds no host to reach and fails; Shutdown is done once the frame is over. Named messages sent to the
// local client are delivered to it, others have no connection and are dropped. The tick system ticks TickRate times per
// second of game time.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Unity.Netcode
{
    public enum NetworkDelivery { Unreliable, UnreliableSequenced, Reliable, ReliableSequenced, ReliableFragmentedSequenced }

    public class NetworkManager : MonoBehaviour
    {
        public const ulong ServerClientId = 0;
        static NetworkManager s_Singleton;
        /// <summary>The scene's network manager, found when first asked for.</summary>
        public static NetworkManager Singleton { get { if (s_Singleton == null) s_Singleton = FindObjectOfType<NetworkManager>(); return s_Singleton; } }

        readonly List<ulong> m_ConnectedClientsIds = new List<ulong>();
        float m_TickTime;

        public bool IsServer { get; private set; }
        public bool IsHost { get; private set; }
        public bool IsClient { get; private set; }
        public bool IsListening { get { return IsServer || IsClient; } }
        public ulong LocalClientId { get; private set; }
        public IReadOnlyList<ulong> ConnectedClientsIds { get { return m_ConnectedClientsIds; } }
        public string DisconnectReason { get; private set; } = string.Empty;

        public NetworkSceneManager SceneManager { get; } = new NetworkSceneManager();
        public NetworkTickSystem NetworkTickSystem { get; } = new NetworkTickSystem();
        public CustomMessagingManager CustomMessagingManager { get; private set; }

        public event Action<ulong> OnClientConnectedCallback;
        public event Action<ulong> OnClientDisconnectCallback;
        public event Action OnServerStarted;

        public NetworkManager() { CustomMessagingManager = new CustomMessagingManager(this); }

        public bool StartHost()
        {
            if (IsListening) return false;
            IsServer = IsHost = IsClient = true;
            LocalClientId = ServerClientId;
            m_ConnectedClientsIds.Add(LocalClientId);
            OnServerStarted?.Invoke();
            foreach (NetworkObject l_object in FindObjectsOfType<NetworkObject>())
                if (!l_object.IsSpawned) l_object.SpawnWithOwnership(ServerClientId);
            OnClientConnectedCallback?.Invoke(LocalClientId);
            StartCoroutine(RunTicks());
            return true;
        }

        /// <summary>No host can be reached from this process: the client stops at once with a reason.</summary>
        public bool StartClient()
        {
            if (IsListening) return false;
            DisconnectReason = "No host reachable: network sessions run in this process only.";
            OnClientDisconnectCallback?.Invoke(LocalClientId);
            return false;
        }

        /// <summary>As Netcode: the shutdown is asked for here and done in the network loop's update at the end of the frame (after its Destroy calls), where the objects are despawned.</summary>
        public void Shutdown(bool discardMessageQueue = false)
        {
            if (IsListening) PlayerLoop.PostLateUpdate += ShutdownInternal;
        }

        void ShutdownInternal()
        {
            PlayerLoop.PostLateUpdate -= ShutdownInternal;
            foreach (NetworkObject l_object in FindObjectsOfType<NetworkObject>())
                if (l_object.IsSpawned) l_object.Despawn(false);
            bool l_wasClient = IsClient;
            IsServer = IsHost = IsClient = false;
            m_ConnectedClientsIds.Clear();
            if (l_wasClient) OnClientDisconnectCallback?.Invoke(LocalClientId);
        }

        System.Collections.IEnumerator RunTicks()
        {
            m_TickTime = 0;
            while (IsListening)
            {
                yield return null;
                m_TickTime += Time.deltaTime;
                float l_period = 1f / NetworkTickSystem.TickRate;
                while (m_TickTime >= l_period && IsListening)
                {
                    m_TickTime -= l_period;
                    NetworkTickSystem.RaiseTick();
                }
            }
        }
    }

    public class NetworkSceneManager
    {
        public LoadSceneMode ClientSynchronizationMode { get; private set; }
        public void SetClientSynchronizationMode(LoadSceneMode mode) { ClientSynchronizationMode = mode; }
    }

    public class NetworkTickSystem
    {
        public uint TickRate { get; set; } = 30;
        public event Action Tick;
        internal void RaiseTick() { Tick?.Invoke(); }
    }

    public class CustomMessagingManager
    {
        public delegate void HandleNamedMessageDelegate(ulong senderClientId, FastBufferReader messagePayload);

        readonly NetworkManager m_Manager;
        readonly Dictionary<string, HandleNamedMessageDelegate> m_Handlers = new Dictionary<string, HandleNamedMessageDelegate>();

        internal CustomMessagingManager(NetworkManager manager) { m_Manager = manager; }

        public void RegisterNamedMessageHandler(string name, HandleNamedMessageDelegate callback) { m_Handlers[name] = callback; }
        public void UnregisterNamedMessageHandler(string name) { m_Handlers.Remove(name); }

        public void SendNamedMessage(string messageName, ulong clientId, FastBufferWriter messageStream, NetworkDelivery networkDelivery = NetworkDelivery.ReliableSequenced)
        {
            if (clientId != m_Manager.LocalClientId || !m_Manager.IsListening) return;
            if (m_Handlers.TryGetValue(messageName, out HandleNamedMessageDelegate l_handler))
                l_handler(m_Manager.LocalClientId, new FastBufferReader(messageStream.ToArray()));
        }
    }
}
