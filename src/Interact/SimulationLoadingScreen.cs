/*
 * Shows simulation progress text on a sibling LoadingAnimation and removes the GameObject when the
 * simulation becomes active. Start maps the scene manager's current state to an updater delegate.
 * Each frame, Update compares the state with the last one seen, remaps the updater only on a
 * change, and then calls it. SceneManager and XdeServer are assigned from outside and must be set
 * before they are read.
 */
using System;
using Interact.Server;
using UnityEngine;
using RalmeTor.Core;
using Zenject;
using Object = UnityEngine.Object;

namespace Interact
{
    /// <summary>
    /// Tracks the simulation state, updates the loading text and destroys itself once the
    /// simulation is active.
    /// </summary>
    public class SimulationLoadingScreen : MonoBehaviour
    {
        private XsmSceneManager m_sceneManager;
        private XdeServer m_xdeServer;

        /// <summary>
        /// Chosen by SetState and called every frame by Update.
        /// </summary>
        private Action m_updater;

        /// <summary>
        /// Lets SetState run only on transitions, not every frame.
        /// </summary>
        private SIMULATION_STATE m_lastKnownState;

        public XsmSceneManager SceneManager
        {
            get => this.m_sceneManager;
            set => this.m_sceneManager = value;
        }

        public XdeServer XdeServer
        {
            get => this.m_xdeServer;
            set => this.m_xdeServer = value;
        }

        // Start is called before the first frame update
        void Start()
        {
            // SceneManager has to be assigned before Start runs, or this throws.
            this.SetState(this.m_sceneManager.SimulationState);
            this.m_lastKnownState = this.m_sceneManager.SimulationState;
        }

        // Update is called once per frame
        void Update()
        {
            // For example, going from INACTIVE to LOADING swaps UpdateInactive for UpdateLoading
            // once.
            if (this.m_sceneManager.SimulationState != this.m_lastKnownState)
            {
                this.SetState(this.m_sceneManager.SimulationState);
                this.m_lastKnownState = this.m_sceneManager.SimulationState;
            }

            // Throws if the first state was STOPPING, because no updater has been set yet.
            this.m_updater();
        }

        /// <summary>
        /// For example, LOADING followed by STATE_SET keeps UpdateLoading running.
        /// </summary>
        private void SetState(SIMULATION_STATE p_newState)
        {
            switch (p_newState)
            {
                case SIMULATION_STATE.ACTIVE:
                    this.m_updater = this.UpdateActive;
                    break;

                case SIMULATION_STATE.INACTIVE:
                    this.m_updater = this.UpdateInactive;
                    break;

                case SIMULATION_STATE.LOADING:
                    this.m_updater = this.UpdateLoading;
                    break;

                case SIMULATION_STATE.STATE_SET:
                    // STATE_SET keeps the previous updater.
                    break;

                default:
                    // Any state value not listed above throws.
                    throw new ArgumentOutOfRangeException(nameof(p_newState), p_newState, null);
            }
        }

        private void UpdateActive()
        {
            // Destroy is deferred to the end of the frame, so the current Update finishes
            // normally.
            Object.Destroy(this.gameObject);
        }

        private void UpdateInactive()
        {
            // This check comes first so the address read below never touches null settings. While
            // the settings are missing, the status is set and the error is logged on every frame.
            if (this.m_xdeServer.ConnectionSettings == null)
            {
                this.GetComponent<LoadingAnimation>().Status = "No Connection Settings Found";
                Debug.LogError("No connection settings found! Please create and configure a ConnectionSettings and ClientSettings scriptable object. This is required to start the physics server!");
                return;
            }
            if (!this.m_xdeServer.IsClientConnected)
            {
                // A LoadingAnimation is required on this same GameObject for every status update.
                this.GetComponent<LoadingAnimation>().Status = "Connecting to simulation server " + this.m_xdeServer.ConnectionSettings.serverAddress;
            }
            else
            {
                this.GetComponent<LoadingAnimation>().Status = "Waiting to start physics";
            }
        }

        private void UpdateLoading()
        {
            this.GetComponent<LoadingAnimation>().Status = "Loading physics";
        }
    }
}
