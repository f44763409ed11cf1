using System.Threading.Tasks;
using XRTwin.Network;

namespace XRTwin
{
    /// <summary>
    /// Represents the client's network state.
    /// </summary>
    public class ClientState : NetworkState
    {
        NetworkConnectionController m_connectionController;

        /// <summary>
        /// Constructs a ClientState.
        /// </summary>
        /// <param name="p_mode">Network mode the state represent.</param>
        /// <param name="p_connectionController">Connection controller of the network.</param>
        public ClientState(NetworkMode p_mode, NetworkConnectionController p_connectionController) : base(p_mode)
        {
            m_connectionController = p_connectionController;
        }

        /// <summary>
        /// Exits the state.
        /// </summary>
        /// <returns>An awaitable task.</returns>
        public override async Task OnExitAsync()
        {
            // The connection is disconnected before the Exited handlers run.
            m_connectionController.Disconnect();
            await base.OnExitAsync();
        }
    }
}
