namespace Interact.Immersion.DesktopNavigation
{
    #pragma warning disable
    using UnityEngine;
    using UnityEngine.InputSystem;
    using static Interact.Immersion.DesktopNavigation.Navigation;
    #pragma warning restore

    /// <summary>
    /// Perspective zoom moves the rig along its forward axis. Orthographic zoom changes
    /// orthographicSize and then moves the rig to the position that matches that size.
    /// </summary>
    internal class ZoomHandler : INavigationHandler
    {
        /// <summary>
        /// The size bounds keep the orthographic view from collapsing to zero or growing without
        /// limit.
        /// </summary>
        private const float MIN_ORTHO_SIZE = 0.1f;

        private const float MAX_ORTHO_SIZE = 115f;

        private Transform m_rootCamera;
        private Camera    m_camera;

        private Target m_target;

        private float m_sensitivityZoom;

        public void Initialize(Transform p_rootCamera, Target p_target, NavigationSensitivity p_sensitivity)
        {
            m_rootCamera      = p_rootCamera;
            m_target          = p_target;
            m_sensitivityZoom = p_sensitivity.zoom;

            if (m_rootCamera != null)
            {
                // Navigate dereferences m_camera without a check, so the rig must have a Camera in
                // its children.
                m_camera = m_rootCamera.GetComponentInChildren<Camera>();
            }
        }

        public void Navigate(InputAction.CallbackContext p_context)
        {
            // * Get the input value.
            float zoomDelta = p_context.ReadValue<Vector2>().y;
            // * Check the input type so we can stop scrolling when mouse leaves app window.
            if (p_context.control.displayName == "Scroll" && !IsMouseOnScreen())
            {
                // Scroll events that arrive while the cursor is outside the window are ignored;
                // other zoom inputs are not filtered.
                return;
            }
            // * Get the master sensitivity value.
            float zoomSensitivity = m_sensitivityZoom * Sensitivity;

            // * Scale the input value with the sensitivity and the distance to the target.
            float zoomFactor = zoomDelta * zoomSensitivity * (m_camera.orthographic ? m_camera.orthographicSize : m_target.Distance);

            if (m_camera.orthographic)
            {
                ZoomOrthographic(zoomFactor);

                // * After updating the ortho projection, recalculate the position
                // * that corresponds to the ortho projection and offset the delta,
                // * as the new logical position of the camera.
                Vector3 newCameraPos = OrthographicMode.GetCameraPosition(m_camera, m_rootCamera, m_target);

                m_rootCamera.position = newCameraPos;
                // The distance is refreshed from the new position so the next pan and zoom steps
                // scale with it.
                m_target.RefreshDistance(newCameraPos);
            }
            else
            {
                // * Transform the direction of the zoom vector into camera space.
                Vector3 dir = m_rootCamera.TransformDirection(new Vector3(0, 0, zoomFactor));
                // * Add the direction to the camera position.
                m_rootCamera.position += dir;
                m_target.RefreshDistance(m_rootCamera.position);
            }



        }

        private void ZoomOrthographic(float p_delta)
        {
            var   aspectRatio = (float)Screen.width / Screen.height;
            // The delta is scaled by half the aspect ratio; on a 1920x1080 screen (about 1.78) a
            // delta of 2 shrinks the size by about 1.78.
            var   d           = p_delta * aspectRatio * 0.5f;
            var   size        = m_camera.orthographicSize - d;
            m_camera.orthographicSize = ClampOrthographicSize(size);
        }

        private float ClampOrthographicSize(float p_size)
        {
            // Clamping the target position was not enough to prevent camera to pass "through" the target,
            // as ortho size allows "zooming" the target without actually moving the camera position.
            return Mathf.Clamp(p_size, MIN_ORTHO_SIZE, MAX_ORTHO_SIZE);
        }

        private bool IsMouseOnScreen()
        {
            // Position is in screen pixels; the bounds are inclusive at both edges.
            Vector2 mousePos = Mouse.current.position.ReadValue();

            // Check if the mouse is within the screen boundaries
            bool isOnScreen = mousePos.x >= 0 && mousePos.x <= Screen.width &&
                              mousePos.y >= 0 && mousePos.y <= Screen.height;

            return isOnScreen;
        }
    }
}
