using UnityEngine;

namespace Interact.Immersion.Tools
{
    /// <summary>
    /// Interface to implement in a measure tool class.
    /// </summary>
    public interface IMeasureTool
    {
        /// <summary>
        /// Called when the action for measurement is needed to be handle.
        /// </summary>
        void OnMeasure(UniversalRaycastHit? p_hit);

        /// <summary>
        /// Cancels the current measurement, same as a restart.
        /// </summary>
        void OnCancelCurrentMeasure();

        /// <summary>
        /// Method for handling the current measurement preview.
        /// </summary>
        void OnUpdatePreview(UniversalRaycastHit? p_hit);
    }
}
