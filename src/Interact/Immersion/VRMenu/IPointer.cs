using UnityEngine;

namespace Interact.Immersion.VRMenu
{
    /// <summary>
    /// Interface for implementing pointer actions and properties of the pointer.
    /// </summary>
    public interface IPointer
    {
        /// <summary>
        /// If this pointer is active.
        /// </summary>
        public bool IsActive { get; }

        /// <summary>
        /// The creator of the pointer which handles the actions.
        /// </summary>
        public GameObject Creator { get; set; }

        /// <summary>
        /// The position of the pointer.
        /// </summary>
        public Vector3 Position { get; set; }

        /// <summary>
        /// The direction of the pointer.
        /// </summary>
        public Vector3 Direction { get; set; }
    }
}
