using UnityEngine.InputSystem;

namespace Interact.Immersion.DesktopNavigation
{
    /// <summary>
    /// Rules for CAD Solidworks software user experience.
    /// </summary>
    public class SolidworksNavigation : Navigation
    {
        // Order of pressed mouse button is important in SolidworksNavigation Design
        private bool m_isRotatePressed = false;
        /// <summary>
        /// Pan takes priority: while it is held, a rotate press is only recorded, and rotation
        /// resumes once pan is released.
        /// </summary>
        private bool m_isPanPressed = false;

        override internal string GetName()
        {
            return "Solidworks";
        }

        /// <summary>
        /// Toggles pan axes ON/OFF for the Solidworks navigation design.
        /// </summary>
        /// <param name="p_context">The context given by the input system.</param>
        protected override void TogglePan(InputAction.CallbackContext p_context)
        {
            if (p_context.started)
            {
                // Pan disables rotation even if rotate is already held, so only one action moves
                // the camera at a time.
                m_isPanPressed = true;

                m_desktopNavigationControls.Navigation.Pan.Enable();
                m_desktopNavigationControls.Navigation.OrbitalRotate.Disable();
                SwitchCursor(CursorType.PAN);
                InvokePanChanged(true);
            }
            else if (p_context.canceled)
            {
                m_isPanPressed = false;

                m_desktopNavigationControls.Navigation.Pan.Disable();
                // Rotate is still held, so rotation comes back at once instead of ending the
                // interaction.
                if (m_isRotatePressed)
                {
                    m_desktopNavigationControls.Navigation.OrbitalRotate.Enable();
                    SwitchCursor(CursorType.ORBITAL);
                    InvokeOrbitalChanged(true);
                }
                else if (!IsInputActive)
                {
                    SwitchCursor(CursorType.DEFAULT);
                    InvokePanChanged(false);
                }
            }
        }

        /// <summary>
        /// Toggles orbitalRotate axis ON/OFF for the Solidworks navigation design.
        /// </summary>
        /// <param name="p_context">The context given by the input system.</param>
        protected override void ToggleOrbitalRotation(InputAction.CallbackContext p_context)
        {
            if (p_context.started)
            {
                m_isRotatePressed = true;

                // Rotation waits until pan is released; the TogglePan release branch then enables
                // it.
                if (m_isPanPressed)
                {
                    return;
                }
                m_desktopNavigationControls.Navigation.OrbitalRotate.Enable();
                SwitchCursor(CursorType.ORBITAL);
                InvokeOrbitalChanged(true);
            }
            else if (p_context.canceled)
            {
                // The flag is cleared even when rotation never started because pan was held, so a
                // later pan release does not restore it.
                m_isRotatePressed = false;

                m_desktopNavigationControls.Navigation.OrbitalRotate.Disable();
                if (!IsInputActive)
                {
                    SwitchCursor(CursorType.DEFAULT);
                    InvokeOrbitalChanged(false);
                }
            }
        }
    }
}
