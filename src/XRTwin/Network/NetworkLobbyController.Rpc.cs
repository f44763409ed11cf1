namespace XRTwin.Network
{
    using System.Linq;
    using Unity.Netcode;

    /// <summary>
    /// The server side of the lobby: joining users are registered with a colour of the server's
    /// palette, user changes and chat messages go through the server, and every change of the
    /// registry is sent whole to the other clients.
    /// </summary>
    public partial class NetworkLobbyController
    {
        [ServerRpc(RequireOwnership = false)]
        private void ConfirmUserJoinServerRpc(ClientDataPayload p_payload, ServerRpcParams p_serverRpcParams = default)
        {
            ClientData l_data = p_payload.Data;
            l_data.color = m_networkDataModel.ColorProvider.GetFirstAvailable().Ref;
            m_networkDataModel.ClientRegistry.AddClient(p_serverRpcParams.Receive.SenderClientId, l_data);
            ShareClientRegistry();
        }

        [ServerRpc(RequireOwnership = false)]
        private void UpdateClientDataServerRpc(ulong p_clientId, ClientDataPayload p_payload)
        {
            m_networkDataModel.ClientRegistry.UpdateClient(p_clientId, p_payload.Data);
            ShareClientRegistry();
        }

        [ServerRpc(RequireOwnership = false)]
        private void AddMessageServerRpc(MessagePayload p_payload)
        {
            // The sender already stamped its id and name.
            AddMessage(p_payload.Data, false);
        }

        [ClientRpc]
        private void DispatchMessageClientRpc(MessagePayload p_payload, ClientRpcParams p_clientRpcParams = default)
        {
            m_networkDataModel.MessageHistory.AddMessage(p_payload.Data);
        }

        private void ShareClientRegistry()
        {
            var target = CreateBroadcastParams(m_networkDataModel.ClientRegistry.Ids.Where(p_id => p_id != OwnerClientId).ToArray());
            UpdateClientRegistryClientRpc(new ClientRegistryPayload(m_networkDataModel.ClientRegistry), target);
        }

        /// <summary>
        /// The server's registry is the one sent, so the server keeps its own.
        /// </summary>
        [ClientRpc]
        private void UpdateClientRegistryClientRpc(ClientRegistryPayload p_payload, ClientRpcParams p_clientRpcParams = default)
        {
            if (IsServer)
                return;
            m_networkDataModel.ClientRegistry.ReplaceData(p_payload.Registry.Ids.ToArray(), p_payload.Registry.Clients.ToArray());
        }
    }
}
