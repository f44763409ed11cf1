namespace Interact.Immersion.DesktopNavigation
{
    #pragma warning disable
    using UnityEngine;
    using UnityEngine.InputSystem;
    using static Interact.Immersion.DesktopNavigation.Navigation;
    #pragma warning restore

    /// <summary>
    /// Pan and rotate modes here follow the mouse conventions of the Catia package.
    /// </summary>
    public class CatiaNavigation : Navigation
    {
        private bool m_isPanKeyPressed = false;

        internal override string GetName() => "Catia";

        /// <summary>
        /// Toggle the pan mode.
        /// </summary>
        /// <param name="p_context">The current state of the inputs.</param>
        protected override void TogglePan(InputAction.CallbackContext p_context)
        {
            // Unlike the base class, ZoomDelta is not disabled here, so a zoom state that is
            // already running survives entering pan.
            if (p_context.started)
            {
                m_desktopNavigationControls.Navigation.Pan.Enable();
                m_desktopNavigationControls.Navigation.LocalRotateXY.Disable();
                m_desktopNavigationControls.Navigation.OrbitalRotate.Disable();
                m_isPanKeyPressed = true;
                SwitchCursor(CursorType.PAN);
                InvokePanChanged(true);
            }
            else if (p_context.canceled)
            {
                m_isPanKeyPressed = false;
                // Releasing pan also ends the pan-plus-orbit zoom that ToggleOrbitalRotation turns
                // on.
                m_desktopNavigationControls.Navigation.ZoomDelta.Disable();
                m_desktopNavigationControls.Navigation.Pan.Disable();
                if (!IsInputActive)
                {
                    SwitchCursor(CursorType.DEFAULT);
                    InvokePanChanged(false);
                }
            }
        }

        /// <summary>
        /// Do nothing because Catia doesn't have a zooming key.
        /// </summary>
        /// <param name="p_context">The current state of the inputs.</param>
        protected override void ToggleZoom(InputAction.CallbackContext p_context) { }
        
        /// <summary>
        /// Toggle the orbital mode.
        /// </summary>
        /// <param name="p_context">The current state of the inputs.</param>
        protected override void ToggleOrbitalRotation(InputAction.CallbackContext p_context)
        {
            base.ToggleOrbitalRotation(p_context);

            // If orbit is released while pan is still held, the combination switches to zoom, with
            // the cursor left unchanged.
            if (p_context.canceled && m_isPanKeyPressed)
            {
                m_desktopNavigationControls.Navigation.ZoomDelta.Enable();
            }
        }
    }
}
