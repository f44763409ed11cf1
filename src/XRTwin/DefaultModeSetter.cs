/*
 * Returns the mode controller to the none mode whenever the application enters or leaves
 * simulation mode, so neither transition keeps a previously enabled mode active. Handlers are
 * added on enable and removed on disable in matching pairs.
 */
using Interact.Immersion.Modes;
using Interact.Immersion.VRMenu;
using UnityEngine;

namespace XRTwin
{
    public class DefaultModeSetter : MonoBehaviour
    {
        // Serialized variables
        [SerializeField] private XRApplication m_application;
        [SerializeField] private ModeController m_modeController;
        [SerializeField] private NoneMode m_noneMode;

        //------------------------------------------------------------------------------------------
        private void OnEnable()
        {
            // One handler serves both entry and exit, and OnDisable must remove the same pair or
            // the handler stays attached after the component is disabled.
            m_application.ApplicationModeMachine[XRApplicationMode.SIMULATION].Entered += SetDefaultMode;
            m_application.ApplicationModeMachine[XRApplicationMode.SIMULATION].Exited += SetDefaultMode;
        }

        //------------------------------------------------------------------------------------------
        private void OnDisable()
        {
            m_application.ApplicationModeMachine[XRApplicationMode.SIMULATION].Entered -= SetDefaultMode;
            m_application.ApplicationModeMachine[XRApplicationMode.SIMULATION].Exited -= SetDefaultMode;
        }

        //------------------------------------------------------------------------------------------
        private void SetDefaultMode()
        {
            m_modeController.EnableMode(m_noneMode);
        }

    }
}
