/*
 * Lists the four states a simulation can take, as named enum values.
 */
using System.Xml.Serialization;

namespace xde_types
{
    public enum simulation_state
    {
        /// <summary>
        /// Value zero, so an unset field of this type reads as stopped.
        /// </summary>
        stopped,
        running,
        paused,
        locked
    }
}
