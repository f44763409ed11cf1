using UnityEngine;

namespace XRTwin
{
    /// <summary>
    /// State when the network is disconnecting.
    /// </summary>
    public class DisconnectingState : NetworkState
    {
        /// <summary>
        /// Returns true if the status is transitory.
        /// </summary>
        public override bool IsTransitory => true;

        /// <summary>
        /// Constructs a DisconnectingState.
        /// </summary>
        /// <param name="p_mode">Network mode the state represent.</param>
        public DisconnectingState(NetworkMode p_mode) : base(p_mode)
        {

        }
    }
}
