namespace Interact.Immersion.DesktopNavigation
{
    #pragma warning disable
    using UnityEngine;
    using UnityEngine.InputSystem;
    using static Interact.Immersion.DesktopNavigation.Navigation;
    #pragma warning restore

    /// <summary>
    /// Moves the camera rig and the target by the same world offset, so panning never changes the
    /// distance to the target.
    /// </summary>
    internal class PanHandler : INavigationHandler
    {
        private Transform m_rootCamera;
        private Target    m_target;
        private float     m_sensitivityPan;

        public void Initialize(Transform p_rootCamera, Target p_target, NavigationSensitivity p_sensitivity)
        {
            m_rootCamera     = p_rootCamera;
            m_target         = p_target;
            m_sensitivityPan = p_sensitivity.translate;
        }

        public void Navigate(InputAction.CallbackContext p_context)
        {
            // * Get the input value.
            Vector2 pan = p_context.ReadValue<Vector2>();

            // * Get the master sensitivity value.
            float panSensitivity = m_sensitivityPan * Navigation.Sensitivity;

            // * Scale the input value with the sensitivity and the distance to the target.
            Vector2 scaledPan = pan * (m_target.Distance * panSensitivity);

            // * Transform the direction of the pan vector into camera space.
            Vector3 dir = m_rootCamera.TransformDirection(scaledPan);

            // * Add the direction to the camera position.
            m_rootCamera.position += dir;
            // Shifting the target as well keeps it in front of the camera at the same distance.
            m_target.Position     += dir;
        }
    }
}
