using UnityEngine;
using System;

namespace Interact.Immersion.DesktopNavigation
{
    /// <summary>
    /// Interface for implementing towards a tickable handler which will run an Update() Unity method in the LateUpdate() method
    /// from the DesktopNavigationManager.
    /// </summary>
    public interface ITickableHandler : INavigationHandler
    {
        /// <summary>
        /// Called by the DesktopNavigationManager in the LateUpdate method from Unity.
        /// </summary>
        void UpdateNavigation();

        /// <summary>
        /// Called when the Handler has reached its target.
        /// </summary>
        event Action<ITickableHandler> Completed;
    }
}
