using System.Threading.Tasks;
using XRTwin.Network;

namespace XRTwin
{
    /// <summary>
    /// Represents the host's network state.
    /// </summary>
    public class HostState : NetworkState
    {
        NetworkConnectionController m_connectionController;
        NetworkEntitiesSynchronizer m_entitySynchronizer;

        /// <summary>
        /// Constructs a HostState.
        /// </summary>
        /// <param name="p_mode">Network mode the state represent.</param>
        /// <param name="p_connectionController">Connection controller of the network.</param>
        public HostState(NetworkMode p_mode, NetworkConnectionController p_connectionController, NetworkEntitiesSynchronizer p_entitySynchronizer) : base(p_mode)
        {
            m_entitySynchronizer = p_entitySynchronizer;
            m_connectionController = p_connectionController;
        }

        /// <summary>
        /// Exits the state.
        /// </summary>
        /// <returns>An awaitable task.</returns>
        public override async Task OnExitAsync()
        {
            // Synchronization is reset before disconnecting, and both happen before the Exited
            // handlers run.
            m_entitySynchronizer.ResetSynchronization();
            m_connectionController.Disconnect();
            await base.OnExitAsync();
        }
    }

}
