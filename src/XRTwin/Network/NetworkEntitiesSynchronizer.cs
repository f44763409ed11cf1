/*
 * Keeps rigid-body entity transforms in step from the host to clients over a named custom message.
 * When every client is ready, the host sends a client RPC that runs on every peer, host included,
 * and caches each entity that has a transform by id. The host then compares positions on each
 * network tick and sends only the entities that moved. Clients register a handler that checks the
 * payload and applies the received poses to their cached entities. Despawning clears the cache and
 * unhooks the host's tick.
 */
using System.Collections.Generic;
using System.Linq;
using Unity.Collections;
using Unity.Netcode;
using Unity.Profiling;
using UnityEngine;
using XRTwin.Data;

namespace XRTwin.Network
{
    public partial class NetworkEntitiesSynchronizer : NetworkBehaviour
    {
        private const string MESSAGE_NAME = "XRTWIN_ENTT_TRANSPORT";

        #region Profiling
        private static readonly ProfilerMarker s_serverTick = new ProfilerMarker("NetworkUserController.ServerTick");
        private static readonly ProfilerMarker s_fetchEntity = new ProfilerMarker("NetworkUserController.FetchEntityToUpdate");
        private static readonly ProfilerMarker s_updateEntities = new ProfilerMarker("NetworkUserController.UpdateEntities");
        #endregion

        [SerializeField]
        private XRApplication m_application;

        /// <summary>
        /// Id-to-entity lookup filled once per synchronization. Dictionary.Add throws on a
        /// duplicate id, so ResetSynchronization must clear it before the next init.
        /// </summary>
        private Dictionary<int,SceneEntity> m_cacheEntityTransforms;
        /// <summary>
        /// Host only: each tracked transform paired with the last pose that was sent.
        /// </summary>
        private EntityData[] m_networkedEntitiesTransforms;

        private void Awake()
        {
            m_cacheEntityTransforms = new Dictionary<int,SceneEntity>();
        }


        public override void OnNetworkSpawn()
        {
            if (IsHost)
            {
                m_application.NetworkDataModel.ReadOnlyClientRegistry.AllClientReady += StartSynchronization;
            }
        }

        public override void OnNetworkDespawn()
        {
            if (IsHost)
            {
                m_application.NetworkDataModel.ReadOnlyClientRegistry.AllClientReady -= StartSynchronization;
            }
            base.OnNetworkDespawn();
            ResetSynchronization();
        }

        private void StartSynchronization()
        {
            StartSynchronizationClientRPC();
        }

        [ClientRpc]
        private void StartSynchronizationClientRPC()
        {
            // A ClientRpc also runs on the host, which is why InitSynchronization branches on
            // IsHost.
            InitSynchronization();
        }

        private void InitSynchronization()
        {
            foreach (RigidBodyEntity entity in m_application.DataModel.Managers.RigidBodies.Entities)
            {
                if (entity.TransformHandler.Transform != null)
                {
                    m_cacheEntityTransforms.Add(entity.Id,entity);
                }
            }

            if (IsHost)
            {
                // The initial state is the current pose, so nothing is sent until an entity moves.
                m_networkedEntitiesTransforms = m_cacheEntityTransforms.Values.Select(p_entity => new EntityData(p_entity, new NetworkEntityTransform(p_entity))).ToArray();
                NetworkManager.NetworkTickSystem.Tick += ServerTick;
                return;
            }

            // Only non-host peers receive and apply updates.
            NetworkManager.CustomMessagingManager.RegisterNamedMessageHandler(MESSAGE_NAME, EntitiesUpdated);
        }

        public void ResetSynchronization()
        {
            m_cacheEntityTransforms.Clear();
            if (IsServer)
            {
                m_networkedEntitiesTransforms = null;
                NetworkManager.NetworkTickSystem.Tick -= ServerTick;
            }
        }

        private void ServerTick()
        {
            if (!IsServer)
            {
                return;
            }

            List<NetworkEntityTransform> entitiesToUpdate = FetchEntityToUpdate();
            if (entitiesToUpdate.Count == 0)
            {
                return;
            }

            SendEntitiesDataToClient(entitiesToUpdate);
        }

        private List<NetworkEntityTransform> FetchEntityToUpdate()
        {
            // Capacity is set to the worst case where every entity moved.
            List<NetworkEntityTransform> entitiesToUpdate = new List<NetworkEntityTransform>(m_networkedEntitiesTransforms.Length);

            for (int i = 0; i < m_networkedEntitiesTransforms.Length; i++)
            {
                EntityData entityData = m_networkedEntitiesTransforms[i];
                var entityTransform = entityData.EntityTransform;
                var entityTransformState = entityData.EntityTransformState;
                entityTransform.GetPositionAndRotation(out var position, out var rotation);
                
                // Unity's Vector3 and Quaternion == use approximate comparison, so movement below
                // their tolerance is not sent.
                if (position != entityTransformState.position ||
                    rotation != entityTransformState.rotation)
                {
                    entityTransformState.position = position;
                    entityTransformState.rotation = rotation;
                    // The state is a struct held in a local copy, so it must be written back into
                    // the array entry, or every later tick would report the same change again.
                    m_networkedEntitiesTransforms[i].EntityTransformState = entityTransformState;
                    entitiesToUpdate.Add(entityTransformState);
                }
            }

            return entitiesToUpdate;
        }

        private void SendEntitiesDataToClient(List<NetworkEntityTransform> p_entitiesToUpdate)
        {
            // Each entry is 32 bytes (int 4 + Vector3 12 + Quaternion 16), plus a 4-byte array
            // length. For example, 3 moved entities need 3×32+4 = 100 bytes.
            int size = NetworkEntityTransform.BYTE_SIZE * p_entitiesToUpdate.Count + sizeof(int);
            // Temp allocation lasts only for this frame; the using block disposes it after all
            // sends.
            var netEntityData = new FastBufferWriter(size, Allocator.Temp);
            using (netEntityData)
            {
                netEntityData.WriteValue(p_entitiesToUpdate.ToArray());
                foreach (var clientData in m_application.NetworkDataModel.ReadOnlyClientRegistry)
                {
                    // The host already holds the true poses, so it skips itself.
                    if (clientData.Key == NetworkManager.ServerClientId)
                    {
                        continue;
                    }
                    // Fragmented delivery lets large arrays span several packets, and sequencing
                    // applies them in order.
                    var delivery = NetworkDelivery.ReliableFragmentedSequenced;
                    NetworkManager.CustomMessagingManager.SendNamedMessage(MESSAGE_NAME, clientData.Key, netEntityData,delivery);
                }
            }
        }
        
        private void EntitiesUpdated(ulong p_senderId, FastBufferReader p_messagePayload)
        {
            if (IsServer)
            {
                ForwardEntitiesUpdate(p_messagePayload);
                return;
            }

            // The leading count is peeked and checked, then the reader seeks back so
            // ReadNetworkSerializable can read the count itself.
            int startPosition = p_messagePayload.Position;
            if (!p_messagePayload.TryBeginRead(sizeof(int)))
            {
                return;
            }
            p_messagePayload.ReadValue(out int entityCount);
            int remainingBytes = p_messagePayload.Length - p_messagePayload.Position;
            // Rejects negative counts or more entries than the bytes left can hold. For example,
            // 64 remaining bytes allow at most 2 entries.
            if (entityCount < 0 || entityCount > remainingBytes / NetworkEntityTransform.BYTE_SIZE)
            {
                return;
            }
            p_messagePayload.Seek(startPosition);

            p_messagePayload.ReadNetworkSerializable(out NetworkEntityTransform[] networkEntityTransform);
            
            for (int i = 0; i < networkEntityTransform.Length; i++)
            {
                NetworkEntityTransform entityTransform = networkEntityTransform[i];
                int entityId = networkEntityTransform[i].entityId;
                // Ids not in this peer's cache are skipped rather than failing the whole update.
                if (!m_cacheEntityTransforms.TryGetValue(entityId, out SceneEntity sceneEntity))
                {
                    continue;
                }
                var entityGo = sceneEntity.TransformHandler.Transform;
                entityGo.SetPositionAndRotation(entityTransform.position,entityTransform.rotation);
            }
        }


        private class EntityData
        {
            public readonly Transform EntityTransform;
            public NetworkEntityTransform EntityTransformState;
            public EntityData(SceneEntity p_entityRef, NetworkEntityTransform p_entityTransformState)
            {
                EntityTransform = p_entityRef.TransformHandler.Transform;
                EntityTransformState = p_entityTransformState;
            }
        }


        private struct NetworkEntityTransform:INetworkSerializable
        {
            public const int BYTE_SIZE = 32;
            public int entityId;
            public Vector3 position;
            public Quaternion rotation;

            public NetworkEntityTransform(SceneEntity p_entity)
            {
                entityId = p_entity.Id;
                position = p_entity.TransformHandler.Transform.position;
                rotation = p_entity.TransformHandler.Transform.rotation;
            }
            
            public void NetworkSerialize<T>(BufferSerializer<T> p_serializer) where T : IReaderWriter
            {
                p_serializer.SerializeValue(ref entityId);
                p_serializer.SerializeValue(ref position);
                p_serializer.SerializeValue(ref rotation);
            }
        }

    }
}
