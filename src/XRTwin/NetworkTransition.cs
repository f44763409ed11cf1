using UnityEngine;
using XRTwin.Network;

namespace XRTwin
{
    /// <summary>
    /// Transition from one NetworkState to another..
    /// </summary>
    public class NetworkTransition : BaseTransition<NetworkState>
    {
        /// <summary>
        /// Constructs the NetworkTransition.
        /// </summary>
        /// <param name="p_origin">State of origin.</param>
        /// <param name="p_target">State of target.</param>
        /// <param name="p_isTargetedFunc">Function that returns true if the transition should happen.</param>
        public NetworkTransition(NetworkState p_origin, NetworkState p_target, IsTargetedHandler p_isTargetedFunc) : base(p_origin, p_target, p_isTargetedFunc) {}

    }
}
