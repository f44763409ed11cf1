using UnityEngine;

namespace Interact.Immersion.DesktopNavigation
{
    /// <summary>
    /// Used to store a point position of an object to focus on.
    /// </summary>
    public class Target
    {
        public Vector3 Position { get; set; }
        /// <summary>
        /// Holds the value from the last RefreshDistance call and does not follow camera or
        /// Position changes by itself.
        /// </summary>
        public float Distance { get; private set; }

        public void RefreshDistance(Vector3 p_cameraPosition)
        {
            Distance = Vector3.Distance(p_cameraPosition, Position);
        }
    }
}
