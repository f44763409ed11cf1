/*
 * Points the UI input module's tracked-device position and orientation actions at whichever hand
 * controller is active, re-applying the binding mask each time the tracker reports a change.
 */
using Interact.Immersion;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;

namespace XRTwin {

    /// <summary>
    /// Configures the Input Module for UI input
    /// </summary>
    [RequireComponent(typeof(InputSystemUIInputModule))]
    public class InputModuleConfigurator : MonoBehaviour
    {
        [SerializeField] XRApplication m_application;
        [SerializeField] Interact.Immersion.ActiveControllerTracker m_controllerTracker;
        [SerializeField] PlayerController m_playerController;

        private InputSystemUIInputModule m_inputModule;

        private void Awake()
        {
            m_inputModule = GetComponent<InputSystemUIInputModule>();
        }

        private void OnEnable()
        {
            m_controllerTracker.OnActiveControllerChanged += OnActiveControllerChanged;
            // Applied once immediately so the mask matches the current controller before any
            // change event arrives.
            OnActiveControllerChanged(m_controllerTracker.ActiveControllerType);
        }

        private void OnDisable()
        {
            m_controllerTracker.OnActiveControllerChanged -= OnActiveControllerChanged;
        }

        private void OnActiveControllerChanged(ActiveControllerTracker.Controller p_controller)
        {
            // LEFT selects ActiveLeft bindings and every other value ActiveRight; the semicolon
            // adds a second group, so Simulated bindings pass with either hand.
            InputBinding l_bindingMask = p_controller == ActiveControllerTracker.Controller.LEFT ?
                    new InputBinding { groups = "ActiveLeft;Simulated" } :
                    new InputBinding { groups = "ActiveRight;Simulated" };
            m_inputModule.trackedDevicePosition.action.bindingMask = l_bindingMask;
            m_inputModule.trackedDeviceOrientation.action.bindingMask = l_bindingMask;
        }
    }
}
