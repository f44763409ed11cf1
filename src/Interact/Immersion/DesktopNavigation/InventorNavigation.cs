namespace Interact.Immersion.DesktopNavigation
{
    #pragma warning disable
    using UnityEngine;
    using UnityEngine.InputSystem;
    using UnityEngine.InputSystem.Controls;
    using static Interact.Immersion.DesktopNavigation.Navigation;
    #pragma warning restore

    /// <summary>
    /// Similar to the Autodesk Inventor navigation but with the following differences :
    /// When the pan action is released before the orbit action, the navigation is not switched back to default.
    /// </summary>
    public class InventorNavigation : Navigation
    {
        /// <summary>
        /// Set when orbit was released while pan was still held; the next pan release then closes
        /// the orbit mode.
        /// </summary>
        private bool m_isOrbit;

        internal override string GetName() => "Inventor";

        /// <summary>
        /// Toggle the pan mode.
        /// </summary>
        /// <param name="p_context">The current state of the inputs.</param>
        protected override void TogglePan(InputAction.CallbackContext p_context)
        {
            if (p_context.started)
            {
                // While that orbit hold is pending, a fresh pan press does not start a pan.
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
                // This ends the orbit that the pan key kept alive, and reports an orbit change
                // rather than a pan change.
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
        /// Toggle the orbital mode.
        /// </summary>
        /// <param name="p_context">The current state of the inputs.</param>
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
                // * Check if the pan key is pressed to avoid disabling the orbital mode while the pan key is pressed.
                ButtonControl panButton = m_desktopNavigationControls.Navigation.IsPan.controls[0] as ButtonControl;
                if (panButton != null && panButton.isPressed)
                {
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
