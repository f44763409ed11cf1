/*
 * Wraps client data, the client registry and chat messages as Netcode serializable payloads. Each
 * NetworkSerialize runs for both reading and writing, so fields are visited in one fixed order.
 * The registry payload instead splits into separate writer and reader paths and sends ids and
 * client data as two parallel arrays.
 */
namespace XRTwin.Network
{
    using System.Linq;
    using Unity.Netcode;

    public class ClientDataPayload : INetworkSerializable
    {
        private ClientData m_data;
        
        public ClientData Data
        {
            get => m_data;
            set => m_data = value;
        }

        /// <summary>
        /// A parameterless constructor is required because Netcode creates array elements with
        /// new() when it reads arrays of serializable payloads.
        /// </summary>
        public ClientDataPayload()
        {
            m_data = default;
        }

        public ClientDataPayload(ClientData p_data)
        {
            m_data = p_data;
        }

        public void NetworkSerialize<T>(BufferSerializer<T> p_serializer) where T : IReaderWriter
        {
            // The order must match on both ends, so a new field has to be added here in the same
            // position for reader and writer.
            p_serializer.SerializeValue(ref m_data.name);
            p_serializer.SerializeValue(ref m_data.displayDevice);
            p_serializer.SerializeValue(ref m_data.manipulationDevice);
            p_serializer.SerializeValue(ref m_data.bodyTracker);
            p_serializer.SerializeValue(ref m_data.color);
            p_serializer.SerializeValue(ref m_data.hasSceneLoaded);
        }
    }

    public class ClientRegistryPayload : INetworkSerializable
    {
        private ClientRegistry m_registry;

        public ClientRegistry Registry => m_registry;

        /// <summary>
        /// Starts with an empty registry so a received payload has something to fill.
        /// </summary>
        public ClientRegistryPayload()
        {
            m_registry = new();
        }

        public ClientRegistryPayload(ClientRegistry p_registry)
        {
            m_registry = p_registry;
        }

        public void NetworkSerialize<T>(BufferSerializer<T> p_serializer) where T : IReaderWriter
        {
            if (p_serializer.IsWriter)
                Serialize(p_serializer);
            else
                Deserialize(p_serializer);
        }

        private void Serialize<T>(BufferSerializer<T> p_serializer) where T : IReaderWriter
        {
            // Ids and client data are paired by index on read, so both sequences must enumerate in
            // the same order. For example, ids [3, 5] with data [A, B] rebuild client 3 as A and
            // client 5 as B.
            var ids = m_registry.Ids.ToArray();
            var data = m_registry.Clients.Select(p_clientData => new ClientDataPayload(p_clientData)).ToArray();

            p_serializer.SerializeValue(ref ids);
            p_serializer.SerializeValue(ref data);
        }

        private void Deserialize<T>(BufferSerializer<T> p_serializer) where T : IReaderWriter
        {
            // These are empty placeholders; SerializeValue replaces them with the arrays read from
            // the buffer.
            var ids = new ulong[0];
            var data = new ClientDataPayload[0];

            p_serializer.SerializeValue(ref ids);
            p_serializer.SerializeValue(ref data);

            m_registry.ReplaceData(ids, data.Select(p_clientData => p_clientData.Data).ToArray());
        }
    }

    public class MessagePayload : INetworkSerializable
    {
        private Message m_data;

        public Message Data { get => m_data; set => m_data = value; }

        public MessagePayload()
        {
            m_data = default;
        }

        public MessagePayload(Message p_data)
        {
            m_data = p_data;
        }

        public void NetworkSerialize<T>(BufferSerializer<T> p_serializer) where T : IReaderWriter
        {
            p_serializer.SerializeValue(ref m_data.ownerId);
            p_serializer.SerializeValue(ref m_data.ownerName);
            p_serializer.SerializeValue(ref m_data.content);
            p_serializer.SerializeValue(ref m_data.time);
        }
    }
}
