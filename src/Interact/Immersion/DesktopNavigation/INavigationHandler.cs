using UnityEngine;
using UnityEngine.InputSystem;

namespace Interact.Immersion.DesktopNavigation
{
    /// <summary>
    /// Interface for implementing navigation handling with a given keyboard key control.
    /// </summary>
    public interface INavigationHandler
    {
        /// <summary>
        /// Method called on the keyboard press event to handle the navigation action.
        /// </summary>
        void Navigate(InputAction.CallbackContext p_context);

        /// <summary>
        /// Method called when the handler is created to initialize it.
        /// </summary>
        void Initialize(Transform p_rootCamera, Target p_target, Navigation.NavigationSensitivity p_sensitivity);
    }
}
