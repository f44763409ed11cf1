/*
 * Starts and stops the physics simulation on every networked peer. StartSimulation asks
 * SceneSynchronizer to check the clients. If they are in sync, StartSimulationLocally is broadcast
 * by RPC; if not, all clients are synchronized first and the broadcast happens afterwards. Each
 * event handler unsubscribes itself when it runs, so repeated starts do not stack handlers.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using RalmeTor.Core;
using XdeNetwork;

namespace RalmeTor.Studio
{
    
    [RequireComponent(typeof(XdeIdentity))]
    public class SimulationManager : MonoBehaviour
    {
        public GameObject sceneObjects;

        private ObjectManager objectManager;
        private PlayerManager playerManager;
        private XdeScene xdeScene;
        private XdeIdentity xdeIdentity;
        private SceneSynchronizer sceneSynchronizer;

        void Awake()
        {
            objectManager = FindObjectOfType<ObjectManager>();
            playerManager = FindObjectOfType<PlayerManager>();
            xdeScene = FindObjectOfType<XdeScene>();
            xdeIdentity = GetComponent<XdeIdentity>();
            sceneSynchronizer = FindObjectOfType<SceneSynchronizer>();
        }

        public void StartSimulation()
        {
            sceneSynchronizer.CheckSceneSynchronizationEnded += CheckSceneSynchronizationEnded;
            sceneSynchronizer.CheckSceneSynchronizationWithClients();
        }

        private void CheckSceneSynchronizationEnded(bool isSceneSynchronized)
        {
            // This is a one-shot handler: removing it first means a later StartSimulation
            // subscribes exactly once again.
            sceneSynchronizer.CheckSceneSynchronizationEnded -= CheckSceneSynchronizationEnded;

            if (isSceneSynchronized)
            {
                xdeIdentity.CallRPC(nameof(StartSimulationLocally), XdeRPCMode.All, null);
            }
            else
            {
                sceneSynchronizer.SynchronizationEnded += SynchronizationEnded;
                sceneSynchronizer.SynchronizeAllClients();
            }
        }

        private void SynchronizationEnded()
        {
            sceneSynchronizer.SynchronizationEnded -= SynchronizationEnded;
            xdeIdentity.CallRPC(nameof(StartSimulationLocally), XdeRPCMode.All, null);
        }

        [XdeRPC]
        public async void StartSimulationLocally()
        {
            // The start runs only from STOPPED, so a duplicate or late RPC does nothing.
            if (xdeScene.SimulationState != SIMULATION_STATE.STOPPED)
                return;

            if (playerManager != null)
            {
                playerManager.StartSimulation();
            }

            if (objectManager != null)
            {
                objectManager.StartSimulation();
            }

            // Players and objects are prepared before physics starts; StopSimulationLocally
            // reverses this order.
            await xdeScene.StartPhysicAsync();
        }

        public async Task StopSimulationAsync()
        {
            xdeIdentity.CallRPC(StopSimulationLocally, XdeRPCMode.All);

            // Polls the shared scene state in slices of at least 0.1 s, yielding in between, and
            // completes only once the state reads STOPPED.
            while (xdeScene.SimulationState != SIMULATION_STATE.STOPPED)
            {
                var start = DateTime.Now;
                while ((DateTime.Now - start).TotalSeconds < 0.1)
                {
                    await Task.Yield();
                }
            }
        }

        [XdeRPC]
        public async void StopSimulationLocally()
        {
            await xdeScene.StopPhysicAsync();

            if (objectManager != null)
            {
                objectManager.StopSimulation();
            }

            if (playerManager != null)
            {
                playerManager.StopSimulation();
            }
        }
    }
}
