/*
 * Revit-style mouse navigation built on Navigation, overriding the pan and orbit toggles that the
 * input system calls with started and canceled phases. The m_isOrbit flag links the two toggles:
 * releasing orbit while the pan button is still held leaves orbit enabled and sets the flag, and
 * the later pan release turns both actions off. While the flag is set, a new pan press is ignored.
 * Cursor resets and "off" events fire only when IsInputActive is false.
 */
using UnityEngine.InputSystem;

namespace Interact.Immersion.DesktopNavigation
{
    /// <summary>
    /// Rules for CAD Revit software user experience.
    /// </summary>
    public class RevitNavigation : Navigation
    {
        /// <summary>
        /// Set when orbit was released while the pan button stayed held; cleared by the next pan
        /// release or by an orbit release without pan held.
        /// </summary>
        private bool m_isOrbit = false;

        override internal string GetName()
        {
            return "Revit";
        }

        /// <summary>
        /// Toggles pan axes ON/OFF for the default Revit navigation design.
        /// </summary>
        protected override void TogglePan(InputAction.CallbackContext p_context)
        {
            if (p_context.started)
            {
                // In default Revit design, pan is not available when Orbit shortcut is pressed
                if (m_isOrbit)
                {
                    return;
                }

                m_desktopNavigationControls.Navigation.Pan.Enable();
                SwitchCursor(CursorType.PAN);
                InvokePanChanged(true);

            }
            else if (p_context.canceled)
            {
                // A pan release ends the combined state: orbit and pan are both disabled, and an
                // orbit-changed event is raised instead of a pan-changed one.
                if (m_isOrbit)
                {
                    m_isOrbit = false;

                    m_desktopNavigationControls.Navigation.OrbitalRotate.Disable();
                    m_desktopNavigationControls.Navigation.Pan.Disable();
                    if (!IsInputActive)
                    {
                        SwitchCursor(CursorType.DEFAULT);
                        InvokeOrbitalChanged(false);
                    }
                    return;
                }

                m_desktopNavigationControls.Navigation.Pan.Disable();
                if (!IsInputActive)
                {
                    SwitchCursor(CursorType.DEFAULT);
                    InvokePanChanged(false);
                }
            }
        }

        /// <summary>
        /// Toggles orbitalRotate axis ON/OFF for the default Revit navigation design.
        /// </summary>
        protected override void ToggleOrbitalRotation(InputAction.CallbackContext p_context)
        {
            if (p_context.started)
            {
                m_desktopNavigationControls.Navigation.OrbitalRotate.Enable();
                SwitchCursor(CursorType.ORBITAL);
                InvokeOrbitalChanged(true);
            }
            else if (p_context.canceled)
            {
                // Only the first control bound to IsPan is checked; if it is not a ButtonControl,
                // the cast gives null and pan counts as not held.
                var buttonControl = m_desktopNavigationControls.Navigation.IsPan.controls[0] as UnityEngine.InputSystem.Controls.ButtonControl;

                if (buttonControl != null && buttonControl.isPressed)
                {
                    // Orbit stays enabled here, so the later pan release must disable it.
                    m_isOrbit = true;
                }
                else
                {
                    m_isOrbit = false;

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
}
