using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using XRTwin.Network;

namespace XRTwin
{
    /// <summary>
    /// State machine that manages a NetworkState.
    /// </summary>
    public class NetworkStateMachine : BaseStateMachine<NetworkState, NetworkTransition>
    {
        Dictionary<NetworkMode, NetworkState> m_states;
        ConnectionState m_connectionState;
        NetworkMode m_targetMode;

        /// <summary>
        /// Getter to the different state of the state machine.
        /// </summary>
        /// <param name="p_key">Name of the state.</param>
        /// <returns>The desired state.</returns>
        public NetworkState this[NetworkMode p_key]
        {
            get => m_states[p_key];
        }

        /// <summary>
        /// Returns the connection state.
        /// </summary>
        public ConnectionState ConnectionState { get => m_connectionState; }

        /// <summary>
        /// Gets or Sets the NetworkMode that the network state tries to reach.
        /// </summary>
        public NetworkMode TargetMode { get => m_targetMode; set => m_targetMode = value; }

        /// <summary>
        /// Constructs the NetwrokStateMachine.
        /// </summary>
        public NetworkStateMachine(NetworkConnectionController p_connectionController, NetworkLobbyController p_lobbyController, NetworkEntitiesSynchronizer p_entitySynchronizer)
        {
            m_states = new Dictionary<NetworkMode, NetworkState>();
            // A lost connection sets the target back to SOLO and re-evaluates, so Host or Client
            // leaves through Disconnecting.
            p_connectionController.ClientEvent.ConnectionLost += OnConnectionLost;
            var l_soloState       = new SoloState(NetworkMode.SOLO);
            var l_connectingState = new ConnectingState(NetworkMode.CONNECTING, this, p_connectionController,ConnectionStarted, ConnectionSuccesfull, ConnectionFailed);
            var l_clientState     = new ClientState(NetworkMode.CLIENT, p_connectionController);
            var l_hostState       = new HostState(NetworkMode.HOST, p_connectionController, p_entitySynchronizer);
            var l_disconnectState = new DisconnectingState(NetworkMode.DISCONNECTING);
            // Replaces the empty dictionary created above; the indexer throws KeyNotFoundException
            // for any mode not listed here.
            m_states = new Dictionary<NetworkMode, NetworkState>
            {
                {NetworkMode.SOLO, l_soloState },
                {NetworkMode.CONNECTING, l_connectingState },
                {NetworkMode.CLIENT, l_clientState },
                {NetworkMode.HOST, l_hostState },
                {NetworkMode.DISCONNECTING, l_disconnectState }
            };
            // Allowed paths: Solo→Connecting→Client/Host, Connecting→Solo on failure, and
            // Client/Host→Disconnecting→Solo.
            CreateTransition(l_soloState, l_connectingState);
            CreateTransition(l_connectingState, l_clientState);
            CreateTransition(l_connectingState, l_hostState);
            CreateTransition(l_connectingState, l_soloState);
            CreateTransition(l_clientState, l_disconnectState);
            CreateTransition(l_hostState, l_disconnectState);
            CreateTransition(l_disconnectState, l_soloState);
            // Not awaited. SoloState's enter completes synchronously, so CurrentState is set
            // before the constructor returns.
            StartWithInitialState(l_soloState);
            // Set after the start so that a new machine begins with no connection outcome
            // recorded.
            m_connectionState = ConnectionState.WAITING;
        }

        /// <summary>
        /// Creates a transition from an origin to a target state.
        /// </summary>
        /// <param name="p_origin">State of origin.</param>
        /// <param name="p_target">State of target.</param>
        /// <returns>The new transition.</returns>
        NetworkTransition CreateTransition(NetworkState p_origin, NetworkState p_target)
        {
            var l_transition = new NetworkTransition(p_origin, p_target, IsStateTargeted);
            AddTransition(l_transition);
            return l_transition;
        }

        #region ConnectionState    

        private void ConnectionStarted()
        {
            m_connectionState = ConnectionState.WAITING;
        }

        private void ConnectionSuccesfull()
        {
            m_connectionState = ConnectionState.SUCCESS;
        }

        private void ConnectionFailed(Error.Code p_code)
        {
            m_connectionState = ConnectionState.FAIL;
        }

        private void OnConnectionLost()
        {
            this.m_targetMode = NetworkMode.SOLO;
            NetworkEvaluateAsync();
        }
        #endregion
        /// <summary>
        /// Evaluates if the target state is reached.
        /// </summary>
        /// <param name="p_origin">Actual state of the network.</param>
        /// <param name="p_target">Target state of the network.</param>
        /// <returns>A boolean set to true if the target state is reached.</returns>
        private bool IsStateTargeted(NetworkState p_origin, NetworkState p_target)
        {
            // Targeting depends only on m_targetMode, so callers set TargetMode before calling
            // NetworkEvaluateAsync.
            switch (m_targetMode)
            {
                case NetworkMode.SOLO:
                    if (p_origin.Mode == NetworkMode.HOST || p_origin.Mode == NetworkMode.CLIENT)
                    {
                        if (p_target.Mode == NetworkMode.DISCONNECTING)
                        {
                            return true;
                        }
                    }
                    if(p_origin.Mode == NetworkMode.DISCONNECTING && p_target.Mode == m_targetMode)
                    {
                        return true;
                    }
                    // Abandons a connection attempt only after a recorded failure; while WAITING,
                    // the machine stays in Connecting.
                    if(p_origin.Mode == NetworkMode.CONNECTING && p_target.Mode == m_targetMode && m_connectionState == ConnectionState.FAIL)
                    {
                        return true;
                    }
                    break;
                case NetworkMode.HOST:
                case NetworkMode.CLIENT:
                    if (p_origin.Mode == NetworkMode.SOLO && p_target.Mode == NetworkMode.CONNECTING)
                    {
                        return true;
                    }
                    if (p_origin.Mode == NetworkMode.CONNECTING && p_target.Mode == m_targetMode)
                    {
                        // Reaching Client or Host requires a successful connection. After a FAIL,
                        // the target mode must be set to SOLO to leave Connecting.
                        return ConnectionState == ConnectionState.SUCCESS;
                    }
                    break;
            }
            return false;
        }

        /// <summary>
        /// Evaluates all transition from the current state.
        /// </summary>
        /// <returns>An awaitable task.</returns>
        public async Task NetworkEvaluateAsync()
        {    
            await base.EvaluateAsync();
            // Transitory states such as Disconnecting are passed through right away by evaluating
            // again. If no transition from a transitory state matches, this recursion does not
            // end.
            if(CurrentState.IsTransitory)
            {
                await NetworkEvaluateAsync();
            }
        }   
    }
}
