/*
 * Keeps session users in a dictionary for lookup and an id list for connection order. The two
 * always hold the same ids. Each change raises ClientRegistryUpdated and then checks readiness.
 * StartClientsWaiting arms a one-shot AllClientReady, which fires once all clients report
 * hasSceneLoaded. It also fires straight away if that already holds or the registry is empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace XRTwin.Network
{
    public interface IReadOnlyClientRegistry : IEnumerable<KeyValuePair<ulong, ClientData>>
    {
        event Action<IReadOnlyClientRegistry> ClientRegistryUpdated;
        /// <summary>
        /// Raised once, after StartClientsWaiting, when every registered client has loaded the scene.
        /// </summary>
        event Action AllClientReady;
        int Count { get; }
        ClientData this[ulong p_clientId] { get; }
        IEnumerable<ulong> Ids { get; }
        IEnumerable<ClientData> Clients { get; }
        bool HasClientConnected(ulong p_clientId);
    }

    /// <summary>
    /// The users of the session by client id, in connection order. The server edits it and sends
    /// it whole to the clients, which replace their copy.
    /// </summary>
    public class ClientRegistry : IReadOnlyClientRegistry
    {
        private readonly List<ulong> m_ids = new List<ulong>();
        private readonly Dictionary<ulong, ClientData> m_clients = new Dictionary<ulong, ClientData>();
        private bool m_waitingClients;

        public event Action<IReadOnlyClientRegistry> ClientRegistryUpdated;
        public event Action AllClientReady;

        public int Count => m_ids.Count;
        /// <summary>
        /// An unknown id throws KeyNotFoundException; check HasClientConnected first.
        /// </summary>
        public ClientData this[ulong p_clientId] => m_clients[p_clientId];
        public IEnumerable<ulong> Ids => m_ids;
        /// <summary>
        /// Evaluated lazily over m_ids, so changing the registry while enumerating throws, unlike
        /// GetEnumerator's snapshot.
        /// </summary>
        public IEnumerable<ClientData> Clients => m_ids.Select(p_id => m_clients[p_id]);

        public bool HasClientConnected(ulong p_clientId) => m_clients.ContainsKey(p_clientId);

        public void AddClient(ulong p_clientId, ClientData p_data)
        {
            // Re-adding a known id replaces its data but keeps its place in the order.
            if (!m_clients.ContainsKey(p_clientId)) m_ids.Add(p_clientId);
            m_clients[p_clientId] = p_data;
            Updated();
        }

        public void UpdateClient(ulong p_clientId, ClientData p_data)
        {
            // Unknown ids are ignored with no event, so an update never adds a client.
            if (!m_clients.ContainsKey(p_clientId)) return;
            m_clients[p_clientId] = p_data;
            Updated();
        }

        public void RemoveClient(ulong p_clientId)
        {
            if (!m_clients.Remove(p_clientId)) return;
            m_ids.Remove(p_clientId);
            Updated();
        }

        /// <summary>
        /// p_data must have at least as many entries as p_ids; both are cleared before the copy.
        /// </summary>
        public void ReplaceData(ulong[] p_ids, ClientData[] p_data)
        {
            m_ids.Clear();
            m_clients.Clear();
            for (int i = 0; i < p_ids.Length; i++)
            {
                m_ids.Add(p_ids[i]);
                m_clients[p_ids[i]] = p_data[i];
            }
            Updated();
        }

        /// <summary>
        /// From now on the registry waits for every client to report its scene loaded.
        /// </summary>
        public void StartClientsWaiting()
        {
            m_waitingClients = true;
            CheckClientsReady();
        }

        public void Clear()
        {
            // Disarmed before Updated, so clearing to an empty registry does not fire
            // AllClientReady.
            m_waitingClients = false;
            m_ids.Clear();
            m_clients.Clear();
            Updated();
        }

        private void Updated()
        {
            ClientRegistryUpdated?.Invoke(this);
            CheckClientsReady();
        }

        private void CheckClientsReady()
        {
            if (!m_waitingClients || m_clients.Values.Any(p_client => !p_client.hasSceneLoaded)) return;
            // Reset before invoking, so it fires once per StartClientsWaiting even if a handler
            // changes the registry.
            m_waitingClients = false;
            AllClientReady?.Invoke();
        }

        public IEnumerator<KeyValuePair<ulong, ClientData>> GetEnumerator()
        {
            // Copied into a list so callers may change the registry while iterating.
            return m_ids.Select(p_id => new KeyValuePair<ulong, ClientData>(p_id, m_clients[p_id])).ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
