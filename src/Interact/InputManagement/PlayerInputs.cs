using Interact.XdeExtension;
using UnityEngine.InputSystem;
using Interact.Simulation;
using UnityEngine;

namespace Interact.InputManagement
{
    /// <summary>
    /// Utils class to enable or not the player inputs action asset based on the simulation state.
    /// </summary>
    public class PlayerInputs : XdePermissionUser
    {
        [SerializeField]
        private InputActionAsset m_playerInputs;

        /// <summary>
        /// The base Awake runs first so the permission setup is done before simulation events can
        /// reach CheckPermission.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            InteractPhysicsManager.Instance.XdeScene.SimulationStateChangedEvent += OnSimulationStateChanged;
        }

        private void OnSimulationStateChanged(RalmeTor.Core.SIMULATION_STATE p_state)
        {
            // enable or not player input actions based on simulation state
            if (!CheckPermission()) return;

            // Any other state leaves the asset unchanged; only these two states switch it.
            if (p_state == RalmeTor.Core.SIMULATION_STATE.ACTIVE)
            {
                m_playerInputs.Enable();
            }
            else if(p_state == RalmeTor.Core.SIMULATION_STATE.STOPPED ) 
            {
                m_playerInputs.Disable();
            }
        }

    }
}
