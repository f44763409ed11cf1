using System.Threading.Tasks;
using static XRTwin.Network.ClientEvent;
using XRTwin.Network;


namespace XRTwin
{
    /// <summary>
    /// Represents the state of the network when it's trying to connect to the host.
    /// </summary>
    public class ConnectingState : NetworkState
    {
        NetworkStateMachine m_owner;
        NetworkConnectionController m_connectionController;
        System.Action m_connectionStartedCallback;
        ConnectionSucceedeedHandler m_connectionSucceedeedCallback;
        ConnectionRefusedHandler m_connectionRefusedHandler;

        /// <summary>
        /// Constructs a ConnectingState.
        /// </summary>
        /// <param name="p_mode">Network mode the state represent.</param>
        /// <param name="p_owner">Network statemachine that owns the state.</param>
        /// <param name="p_connectionController">Connection controller of the network.</param>
        public ConnectingState(NetworkMode p_mode, NetworkStateMachine p_owner, NetworkConnectionController p_connectionController, System.Action p_connectionStartedCallback, ConnectionSucceedeedHandler p_connectionSucceedeedCallback, ConnectionRefusedHandler p_connectionRefusedHandler) : base(p_mode)
        {
            m_owner = p_owner;
            m_connectionController = p_connectionController;
            m_connectionStartedCallback = p_connectionStartedCallback;
            m_connectionSucceedeedCallback = p_connectionSucceedeedCallback;
            m_connectionRefusedHandler = p_connectionRefusedHandler;
        }

        /// <summary>
        /// Tries to start the host or the client.
        /// </summary>
        /// <returns>An awaitable task.</returns>
        public override async Task OnEnterAsync()
        {
            // The Entered handlers fire before the connection attempt starts.
            base.OnEnterAsync();
            // Resets the owner's connection state to WAITING before the result handlers are
            // attached.
            m_connectionStartedCallback?.Invoke();

            // The handlers are attached before starting, so a result raised during StartHost or
            // StartClient is not missed. OnExitAsync detaches them, so repeated entries do not
            // stack.
            m_connectionController.ClientEvent.ConnectionSucceedeed += m_connectionSucceedeedCallback;
            m_connectionController.ClientEvent.ConnectionRefused += m_connectionRefusedHandler;

            // Only HOST and CLIENT start anything; any other target mode leaves the state waiting.
            switch (m_owner.TargetMode)
            {
                case NetworkMode.HOST:
                    await m_connectionController.StartHost();
                    break;
                case NetworkMode.CLIENT:
                    await m_connectionController.StartClient();
                    break;
            }
        }

        /// <summary>
        /// Exits the state.
        /// </summary>
        /// <returns>An awaitable task.</returns>
        public override async Task OnExitAsync()
        {
            base.OnExitAsync();
            m_connectionController.ClientEvent.ConnectionSucceedeed -= m_connectionSucceedeedCallback;
            m_connectionController.ClientEvent.ConnectionRefused -= m_connectionRefusedHandler;
        }
    }
}
