using UnityEngine;

namespace RalmeTor.Core
{
    /// <summary>
    /// State of the record for XDE.
    /// </summary>
    public enum RecordState
    {
        /// <summary>
        /// Neither recording nor playing.
        /// </summary>
        None, 
        /// <summary>
        /// This variable states for active, so it is the recordner that is recording the actual scene.
        /// </summary>
        Recording,
        /// <summary>
        /// This variable states for active, so it is actually replicating a scene.
        /// </summary>
        Playing
    };
}
