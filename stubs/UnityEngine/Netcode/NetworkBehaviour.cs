// Stand-in for the Unity package Unity.Netcode: NetworkObject, NetworkBehaviour and NetworkObjectReference. A spawned
// object calls OnNetworkSpawn on the behaviours under it, a despawn calls OnNetworkDespawn. Spawned objects are found
// again by their id. An RPC is sent by the code that Netcode's code generation puts at the top of the RPC method
// (stubs/NetcodeCodegen): __RpcRuns tells whether the method runs here.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Unity.Netcode
{
    public class NetworkObject : MonoBehaviour
    {
        static ulong s_NextId = 1;
        internal static readonly Dictionary<ulong, NetworkObject> s_Spawned = new Dictionary<ulong, NetworkObject>();

        public ulong NetworkObjectId { get; private set; }
        public ulong OwnerClientId { get; private set; }
        public bool IsSpawned { get; private set; }
        public bool IsPlayerObject { get; private set; }
        public NetworkManager NetworkManager { get { return NetworkManager.Singleton; } }
        public bool IsOwner { get { return IsSpawned && NetworkManager != null && OwnerClientId == NetworkManager.LocalClientId; } }

        public void Spawn(bool destroyWithScene = false) { SpawnWithOwnership(NetworkManager.ServerClientId); }
        public void SpawnAsPlayerObject(ulong clientId, bool destroyWithScene = false) { IsPlayerObject = true; SpawnWithOwnership(clientId); }

        public void SpawnWithOwnership(ulong clientId, bool destroyWithScene = false)
        {
            if (NetworkManager == null || !NetworkManager.IsServer) throw new NotServerException("Only the server can spawn a NetworkObject.");
            OwnerClientId = clientId;
            NetworkObjectId = s_NextId++;
            IsSpawned = true;
            s_Spawned[NetworkObjectId] = this;
            foreach (NetworkBehaviour l_behaviour in GetComponentsInChildren<NetworkBehaviour>(true)) l_behaviour.OnNetworkSpawn();
        }

        public void Despawn(bool destroy = true)
        {
            if (!IsSpawned) return;
            foreach (NetworkBehaviour l_behaviour in GetComponentsInChildren<NetworkBehaviour>(true)) l_behaviour.OnNetworkDespawn();
            IsSpawned = false;
            s_Spawned.Remove(NetworkObjectId);
            if (destroy) Destroy(gameObject);
        }
    }

    public abstract class NetworkBehaviour : MonoBehaviour
    {
        public NetworkObject NetworkObject { get { return GetComponentInParent<NetworkObject>(); } }
        public NetworkManager NetworkManager { get { return NetworkManager.Singleton; } }
        public bool IsSpawned { get { NetworkObject l_object = NetworkObject; return l_object != null && l_object.IsSpawned; } }
        public bool IsServer { get { return IsSpawned && NetworkManager.IsServer; } }
        public bool IsHost { get { return IsSpawned && NetworkManager.IsHost; } }
        public bool IsClient { get { return IsSpawned && NetworkManager.IsClient; } }
        public bool IsOwner { get { NetworkObject l_object = NetworkObject; return l_object != null && l_object.IsOwner; } }
        public ulong OwnerClientId { get { NetworkObject l_object = NetworkObject; return l_object != null ? l_object.OwnerClientId : NetworkManager.ServerClientId; } }

        public virtual void OnNetworkSpawn() { }
        public virtual void OnNetworkDespawn() { }

        /// <summary>
        /// Sends an RPC as Netcode does: before the NetworkManager listens, or from an object that is not spawned, the
        /// RPC is refused with an error; otherwise it goes to its targets, and the method runs in this process (the
        /// host: the server and client 0) when this process is one of them: a ClientRpc whose params name other
        /// clients only does not run here.
        /// </summary>
        protected bool __RpcRuns(string p_method, SendTo p_target, object p_clientRpcParams)
        {
            if (NetworkManager == null || !NetworkManager.IsListening)
            {
                Debug.LogError("Rpc methods can only be invoked after starting the NetworkManager!");
                return false;
            }
            if (!IsSpawned)
            {
                Debug.LogError("[Netcode] " + GetType().Name + "." + p_method + ": the RPC of a NetworkObject that is not spawned is not sent.");
                return false;
            }
            IReadOnlyList<ulong> l_targets = p_clientRpcParams is ClientRpcParams l_params ? l_params.Send.TargetClientIds : null;
            switch (p_target)
            {
                case SendTo.NotServer: case SendTo.NotMe: case SendTo.NotAuthority: return false;
                case SendTo.Owner: return IsOwner;
                case SendTo.NotOwner: return !IsOwner;
                case SendTo.ClientsAndHost: return l_targets == null || l_targets.Contains(NetworkManager.LocalClientId);
                default: return true;
            }
        }
    }

    public struct NetworkObjectReference
    {
        ulong m_NetworkObjectId;

        public NetworkObjectReference(NetworkObject networkObject)
        {
            if (networkObject == null || !networkObject.IsSpawned) throw new System.ArgumentException("The NetworkObject must be spawned.");
            m_NetworkObjectId = networkObject.NetworkObjectId;
        }

        public ulong NetworkObjectId { get { return m_NetworkObjectId; } }

        public bool TryGet(out NetworkObject networkObject, NetworkManager networkManager = null)
        {
            return NetworkObject.s_Spawned.TryGetValue(m_NetworkObjectId, out networkObject) && networkObject != null;
        }

        public static implicit operator NetworkObjectReference(NetworkObject networkObject) { return new NetworkObjectReference(networkObject); }
    }

    public class NotServerException : System.Exception { public NotServerException(string message) : base(message) { } }
}
