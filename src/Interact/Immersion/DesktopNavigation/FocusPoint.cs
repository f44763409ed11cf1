using UnityEngine;

namespace Interact.Immersion.DesktopNavigation
{
    /// <summary>
    /// A target position to focus on for navigation.
    /// </summary>
    public struct FocusPoint
    {
        /// <summary>
        /// The best close up position vector.
        /// </summary>
        public Vector3 closeUpPosition;
        /// <summary>
        /// The target position vector.
        /// </summary>
        public Vector3 targetPosition;
        /// <summary>
        /// The distance of the close up position. 
        /// </summary>
        public float distance;
    }
}
