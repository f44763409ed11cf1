using UnityEngine;

namespace RalmeTor.Core
{
    /// <summary>
    /// The status of the XDE physics simulation
    /// </summary>
    public enum SIMULATION_STATE
    {
        /// <summary>
        /// The simulation is not running
        /// </summary>
        INACTIVE,
        /// <summary>
        /// The simulation is running
        /// </summary>
        ACTIVE,
        /// <summary>
        /// The simulation is being loaded/started
        /// </summary>
        LOADING,
        /// <summary>
        /// The simulation failed
        /// </summary>
        FAILED,
        /// <summary>
        /// A state was set on the simulation
        /// </summary>
        STATE_SET,
        /// <summary>
        /// The simulation is stopped (the name the scene behaviour uses for INACTIVE)
        /// </summary>
        STOPPED = INACTIVE
    };
}
