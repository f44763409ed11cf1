/*
 * Coordinates starting and stopping the simulation across the scenario, player, environment and
 * scene controllers and the physics server. Start builds four helpers: a locker that tracks
 * environment loading and player spawning, a checker for the physics server connection, a progress
 * display, and a menu service that relabels the start/stop entry. A start requested through
 * StartSimulationWhenReady waits until the locker reports ready. If the physics start throws, the
 * error is logged and everything is rolled back through StopSimulation.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;

using RalmeTor.Core;
using XRTwin.Physics.UI;

namespace XRTwin
{
[RequireComponent(typeof(XdeNetwork.XdeIdentity))]
public class SimulationController : MonoBehaviour
{
    [Header("XRTwin settings")]
    [SerializeField] private ScenarioController m_scenarioController;
    [SerializeField] private XRApplication m_application;
    [SerializeField] private SceneObjectController m_sceneController;
    [SerializeField] private EnvironmentController m_environmentController;
    [SerializeField] private PlayerController m_playerController;
    [SerializeField] private Interact.Server.XdeServer m_xdeServer;
    [Header("XDE Settings")]
    [SerializeField] private RalmeTor.Core.XdeScene m_xdeScene;
    [SerializeField] private RalmeTor.Studio.XdeStudioProgressBridge m_xdeStudioProgressBridge;

    private SimulationLocker m_simulationLocker;
    private XdeChecker m_xdeChecker;
    private SimulationProgressDisplay m_simulationProgressDisplay;
    private SimulationMenuService m_simulationMenuService;

    public XdeChecker XdeChecker { get => m_xdeChecker; }

    public event Action SimulationReady;
    public event Action<string> FailedToStart;

    private void Start()
    {
        m_simulationLocker = new SimulationLocker(m_environmentController, m_playerController);
        m_xdeChecker = new XdeChecker(m_application, m_xdeServer);
        m_simulationProgressDisplay = new SimulationProgressDisplay(m_application, m_xdeStudioProgressBridge, m_xdeScene);
        m_simulationMenuService = new SimulationMenuService(
            m_application.GetMenuItemInfo,
            m_application.SetMenuItemInfo,
            m_application.ApplicationModeMachine);
        
        // Re-raises the display's failure reports, so listeners only need to subscribe to this
        // component.
        m_simulationProgressDisplay.FailedToStart += OnFailedToStart;

        
    }
    private void OnDestroy()
    {
        // Detaches the menu handlers from the application mode machine so they stop firing once
        // this component is destroyed.
        m_simulationMenuService.UnRegisterEvents(m_application.ApplicationModeMachine);
        m_simulationProgressDisplay.FailedToStart -= OnFailedToStart;
    }
    public void SetSimulationCmd(string p_gotosimCmd, string p_stopsimCmd) 
    {
        m_simulationMenuService.SetCmd(p_gotosimCmd, p_stopsimCmd);
    }

    public void StartSimulationWhenReady()
    {
        // With no loading or spawning in progress the start runs immediately. Otherwise the start
        // is queued in the locker and runs once both finish.
        if (m_simulationLocker.IsReady)
        {
            StartSimulation();
        }
        else
        {
            m_simulationLocker.RegisterOnSimulationReady(
                () => { 
                    StartSimulation();
                }
            );
        }        
    }

    /// <summary>
    /// Awaits the physics stop first, then the scene and the environment in turn, and finally stops
    /// the scenario synchronously.
    /// </summary>
    public async Task StopSimulation() {
        await m_xdeServer.StopPhysics();
        await m_sceneController.StopSimulation();
        await m_environmentController.StopSimulation();
        m_scenarioController.StopSimulation();
    }

    #region PRIVATE METHODS
    private async Task StartSimulation()
    {
        // Starting is allowed only from STOPPED, so requests made while the simulation is running
        // or loading do nothing.
        if (m_xdeScene.SimulationState != SIMULATION_STATE.STOPPED)
        {
            return;
        }

        // The controllers are started before physics. If StartPhysics throws, the catch block
        // stops them again.
        m_scenarioController.StartSimulation();
        m_playerController.StartSimulation();
        m_environmentController.StartSimulation();
        m_sceneController.StartSimulation();
        try
        {
            await m_xdeServer.StartPhysics();
        }
        catch (Exception p_exception)
        {
            Debug.LogError(p_exception);
            await StopSimulation();
        }
    }

    #region EVENTS
    
    private void OnFailedToStart(string p_message) {
        FailedToStart?.Invoke(p_message);
    }
    #endregion EVENTS

    #endregion
}
}
