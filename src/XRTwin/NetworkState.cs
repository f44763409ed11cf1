using System.Threading.Tasks;
using UnityEngine;
using XRTwin.Network;

namespace XRTwin
{
    /// <summary>
    /// Represents the state of the network.
    /// </summary>
    public class NetworkState : BaseState
    {
        /// <summary>
        /// Returns the network mode.
        /// </summary>
        public NetworkMode Mode { get; }

        /// <summary>
        /// Returns true if the status is transitory.
        /// </summary>
        public virtual bool IsTransitory => false;

        /// <summary>
        /// Constructs a NetworkState.
        /// </summary>
        /// <param name="p_mode">Network mode the state represent.</param>
        public NetworkState(NetworkMode p_mode)
        {
            Mode = p_mode;
        }

        /// <summary>
        /// The base call is not awaited. Its Task completes synchronously because BaseState's body
        /// contains no awaits.
        /// </summary>
        public override async Task OnEnterAsync()
        {
            Debug.Log("[XRTwin::NetworkState] " + Mode.ToString() + " entered.");
            base.OnEnterAsync();
        }

        public override async Task OnExitAsync()
        {
            Debug.Log("[XRTwin::NetworkState] " + Mode.ToString() + " exited.");
            base.OnExitAsync();
        }
    }
}
