using UnityEngine;

namespace RalmeTor.Core
{
    /// <summary>
    /// The mode of the layer interaction.
    /// </summary>
    public enum LayerInteraction
    {
        /// <summary>
        /// No interaction.
        /// </summary>
        None,

        /// <summary>
        /// Contact only interaction.
        /// </summary>
        Contact,

        /// <summary>
        /// Full Interaction.
        /// </summary>
        Interference
    }
}
