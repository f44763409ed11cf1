/*
 * Relays a client's entity-transform message: the transforms are read from the payload, copied
 * into a new buffer sized for them, and that buffer is sent by name to each id in the client
 * registry.
 */
using Unity.Collections;
using Unity.Netcode;

namespace XRTwin.Network
{
    public partial class NetworkEntitiesSynchronizer
    {
        /// <summary>
        /// An update a client sent to the server is passed on to every client but the server.
        /// </summary>
        private void ForwardEntitiesUpdate(FastBufferReader p_messagePayload)
        {
            p_messagePayload.ReadNetworkSerializable(out NetworkEntityTransform[] l_entityTransforms);
            // The buffer needs room for each transform plus one int for the length written before
            // the array; for three transforms that is 3 × BYTE_SIZE + 4 bytes.
            int size = NetworkEntityTransform.BYTE_SIZE * l_entityTransforms.Length + sizeof(int);
            using (var netEntityData = new FastBufferWriter(size, Allocator.Temp))
            {
                netEntityData.WriteValue(l_entityTransforms);
                foreach (var clientData in m_application.NetworkDataModel.ReadOnlyClientRegistry)
                {
                    if (clientData.Key == NetworkManager.ServerClientId)
                        continue;
                    // The using block disposes the buffer only after this loop has finished
                    // sending.
                    NetworkManager.CustomMessagingManager.SendNamedMessage(MESSAGE_NAME, clientData.Key, netEntityData, NetworkDelivery.ReliableFragmentedSequenced);
                }
            }
        }
    }
}
