/*
 * Keeps the UI input module's tracked-device pose actions bound to the active controller. When the
 * simulation becomes active, it also sets the module's XR tracking origin to the local player's
 * root. Binding masks are applied on enable and again on every active-controller change reported
 * by the tracker.
 */
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine;
using Interact.Simulation;
using Interact.Immersion;
using System.Linq;

namespace Interact.InputManagement
{
    /// <summary>
    /// Utils class to the InputSystemUIInputModule, using an ActiveControllerTracker to update the tracker pose input bindings
    /// </summary>
    [RequireComponent(typeof(InputSystemUIInputModule))]
    public class InteractEventSystem : MonoBehaviour
    {
        [SerializeField]
        private ActiveControllerTracker m_controllerTracker;
        private InputSystemUIInputModule m_inputModule;

        private void Awake()
        {
            m_inputModule = GetComponent<InputSystemUIInputModule>();
            InteractPhysicsManager.Instance.XdeScene.SimulationStateChangedEvent += OnSimulationStateChanged;
        }

        private void OnEnable()
        {
            m_controllerTracker.OnActiveControllerChanged += OnActiveControllerChanged;
            // Applies the current side immediately, because the tracker only reports later
            // changes.
            OnActiveControllerChanged(m_controllerTracker.ActiveControllerType);
        }

        private void OnDisable()
        {
            m_controllerTracker.OnActiveControllerChanged -= OnActiveControllerChanged;
        }

        private void OnActiveControllerChanged(ActiveControllerTracker.Controller p_controller)
        {
            // Masks bindings by group. Both masks include Simulated, so bindings in that group
            // stay usable with either hand active.
            InputBinding l_inputBindings = p_controller == ActiveControllerTracker.Controller.LEFT ? new InputBinding() { groups = "ActiveLeft;Simulated" } : new InputBinding() { groups = "ActiveRight;Simulated" };
            m_inputModule.trackedDevicePosition.action.bindingMask = l_inputBindings;
            m_inputModule.trackedDeviceOrientation.action.bindingMask = l_inputBindings;
        }

        private void OnSimulationStateChanged(RalmeTor.Core.SIMULATION_STATE p_state)
        {
            if (p_state == RalmeTor.Core.SIMULATION_STATE.ACTIVE)
            {
                // The player id is the text after the first underscore in the XDE client id, so an
                // id of client_2 gives 2. int.Parse throws if that part is missing or is not an
                // integer.
                int l_playerId = int.Parse(InteractPhysicsManager.Instance.StartServers.XdeServer.ClientDescription.id.Split("_")[1]);
                // First throws when no PlayerInfo in the scene has the matching id.
                Transform l_playerRoot = FindObjectsByType<PlayerInfo>(FindObjectsSortMode.None).First(p_player => p_player.PlayerId == l_playerId).transform;
                m_inputModule.xrTrackingOrigin = l_playerRoot;
            }
        }
    }
}
