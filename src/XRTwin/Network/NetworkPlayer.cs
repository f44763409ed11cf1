using System;
using Unity.Netcode;

namespace XRTwin.Network
{
    /// <summary>
    /// The networked avatar of a user; it tells its owner when the session removes it.
    /// </summary>
    public class NetworkPlayer : NetworkBehaviour
    {
        public event Action<NetworkBehaviour> Despawned;

        public override void OnNetworkDespawn()
        {
            Despawned?.Invoke(this);
            base.OnNetworkDespawn();
        }
    }
}
