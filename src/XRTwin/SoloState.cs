using XRTwin.Network;

namespace XRTwin
{
    /// <summary>
    /// Represents the solo's network state.
    /// </summary>
    /// <param name="p_mode">Network mode the state represent.</param>
    public class SoloState : NetworkState
    { 
        /// <summary>
        /// The initial state, and the only state with no side effects on enter or exit.
        /// </summary>
        public SoloState(NetworkMode p_mode) : base(p_mode) { }
    }
}
