/*
 * Builds a state machine with four states (launcher, design, simulation and reporting) and wires
 * eight transitions between them. A move happens when a target mode is named. The constructor only
 * creates the states. Initialize must then be called once: it hands each state its controllers,
 * builds and registers the transitions, and starts in the launcher state. Every transition gets
 * IsStateTargeted as its condition, which is true only while SwitchMode holds a target equal to
 * that transition's target state. Check failures raised by the two transitions into simulation are
 * relayed through CheckSimulationFailed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Interact.Locomotion;
using RalmeTor.Studio;
using XRTwin.AppLogic.Scene.Cameras;
using XRTwin.Data;
using XRTwin.Physics.UI;

namespace XRTwin
{
    public class ApplicationStateMachine : BaseStateMachine<ApplicationState, ApplicationTransition>
    {
        /// <summary>
        /// States keyed by mode, filled once in the constructor. The indexer and SwitchMode throw
        /// KeyNotFoundException for a mode that is not one of the four keys.
        /// </summary>
        private readonly Dictionary<XRApplicationMode, ApplicationState> m_states;

        /// <summary>
        /// Target of the switch in progress. It is null outside SwitchMode, which makes
        /// IsStateTargeted false for every transition.
        /// </summary>
        private ApplicationState m_targetState;

        public ApplicationState this[XRApplicationMode p_mode]
        {
            get { return m_states[p_mode]; }
        }

        public ApplicationStateMachine()
        {
            // Each state is built with the same mode it is stored under, so a state's Mode always
            // matches its dictionary key. Reporting uses the ReplayState type.
            ApplicationState launcherState = new LauncherState(XRApplicationMode.LAUNCHER);
            ApplicationState designState = new DesignState(XRApplicationMode.DESIGN);
            ApplicationState simulationState = new SimulationState(XRApplicationMode.SIMULATION);
            ApplicationState reportingState = new ReplayState(XRApplicationMode.REPORTING);

            m_states = new Dictionary<XRApplicationMode, ApplicationState>()
            {
                { XRApplicationMode.LAUNCHER, launcherState },
                { XRApplicationMode.DESIGN, designState },
                { XRApplicationMode.SIMULATION, simulationState },
                { XRApplicationMode.REPORTING, reportingState }
            };
        }

        /// <summary>
        /// Must run before SwitchMode or AddToTransition, since transitions and the initial state
        /// only exist after it. The casts rely on the concrete types created in the constructor.
        /// </summary>
        public void Initialize(XRApplication p_application, PlayerController p_playerController, SimulationController p_simulationController, 
            ScenarioController p_scenarioController, SceneObjectController p_sceneController, ReplayController p_replayController, ResourceController p_resourceController,
            CheckerManager p_checkerManager, XRTwinProjectManager p_projectManager, ToolsController p_toolsController, SceneCameraManager p_sceneCameraManager)
        {
            ((LauncherState)m_states[XRApplicationMode.LAUNCHER]).Initialize(p_application, p_replayController, p_sceneCameraManager);
            ((DesignState)m_states[XRApplicationMode.DESIGN]).Initialize(p_application, p_playerController, p_sceneController, p_projectManager, p_sceneCameraManager);
            ((SimulationState)m_states[XRApplicationMode.SIMULATION]).Initialize(p_playerController, p_sceneController, p_simulationController, p_scenarioController, p_application, p_toolsController, p_sceneCameraManager);
            ((ReplayState)m_states[XRApplicationMode.REPORTING]).Initialize(p_playerController, p_sceneController, p_replayController, p_sceneCameraManager);

            // Every transition receives IsStateTargeted as its condition, so none fires unless its
            // target is the one SwitchMode named.
            ApplicationTransition transitionLauncherToDesign =
                new LauncherToDesignTransition(m_states[XRApplicationMode.LAUNCHER], m_states[XRApplicationMode.DESIGN], IsStateTargeted, p_application, p_resourceController);
            ApplicationTransition transitionDesignToLauncher =
                new DesignToLauncherTransition(m_states[XRApplicationMode.DESIGN], m_states[XRApplicationMode.LAUNCHER], IsStateTargeted, p_resourceController);
            ApplicationTransition transitionLauncherToSimulation =
                new LauncherToSimulationTransition(m_states[XRApplicationMode.LAUNCHER], m_states[XRApplicationMode.SIMULATION], IsStateTargeted, p_simulationController, p_application, p_checkerManager);
            // A project opened in simulation has its loaders too (its design is entered from there), released back to the launcher.
            transitionLauncherToSimulation.Processed += p_resourceController.InitializeLoaders;
            // Leaving simulation for the launcher reuses the design-to-launcher transition type,
            // with simulation as the origin.
            ApplicationTransition transitionSimulationToLauncher =
                new DesignToLauncherTransition(m_states[XRApplicationMode.SIMULATION], m_states[XRApplicationMode.LAUNCHER], IsStateTargeted, p_resourceController);
            ApplicationTransition transitionDesignToSimulation = new DesignToSimulationTransition(m_states[XRApplicationMode.DESIGN], m_states[XRApplicationMode.SIMULATION], IsStateTargeted, p_application, p_simulationController, p_checkerManager);
            ApplicationTransition transitionSimulationToDesign = new SimulationToDesignTransition(m_states[XRApplicationMode.SIMULATION], m_states[XRApplicationMode.DESIGN], IsStateTargeted, p_application);
            // Launcher to reporting is a plain transition with no extra controllers.
            ApplicationTransition transitionLauncherToReporting = new ApplicationTransition(m_states[XRApplicationMode.LAUNCHER], m_states[XRApplicationMode.REPORTING], IsStateTargeted);
            ApplicationTransition transitionReportingToLauncher = new ToLauncherTransition(m_states[XRApplicationMode.REPORTING], m_states[XRApplicationMode.LAUNCHER], IsStateTargeted);
            
            ((LauncherToSimulationTransition)transitionLauncherToSimulation).OnCheckFailed += OnCheckFailed;
            ((DesignToSimulationTransition)transitionDesignToSimulation).OnCheckFailed += OnCheckFailed;

            // No transition links design or simulation to reporting. With reporting as the target,
            // the design-to-launcher condition is false too, so reaching reporting from design
            // takes two SwitchMode calls: one to the launcher, then one to reporting.
            AddTransition(transitionLauncherToDesign);
            AddTransition(transitionDesignToLauncher);
            AddTransition(transitionLauncherToSimulation);
            AddTransition(transitionSimulationToLauncher);
            AddTransition(transitionDesignToSimulation);
            AddTransition(transitionSimulationToDesign);
            AddTransition(transitionLauncherToReporting);
            AddTransition(transitionReportingToLauncher);
            
            // The launcher is the starting state, so its entry logic is what first runs here.
            var initState = (LauncherState)m_states[XRApplicationMode.LAUNCHER];
            StartWithInitialState(initState);
        }

        /// <summary>
        /// Sets the target, awaits the base evaluation, then clears the target. For example, from
        /// the launcher, SwitchMode(DESIGN) makes only the launcher-to-design condition true, so
        /// only that transition can be chosen.
        /// </summary>
        public async Task SwitchMode(XRApplicationMode p_targetMode)
        {
            m_targetState = m_states[p_targetMode];
            await EvaluateAsync();
            // Clearing the target keeps any later evaluation from following a stale target.
            m_targetState = null;
        }

        /// <summary>
        /// Attaches a handler to the Processed event of the transition from one mode to another.
        /// The transition is matched by reference on its origin and target states. First throws
        /// InvalidOperationException when no such transition exists, for example DESIGN to
        /// REPORTING.
        /// </summary>
        public void AddToTransition(XRApplicationMode p_from, XRApplicationMode p_to, ApplicationTransition.ProcessedHandler p_handler)
        {
            if (!m_states.ContainsKey(p_from))
            {
                throw new Exception("This state doesn't exist: " + p_from);
            }
            if (!m_states.ContainsKey(p_to))
            {
                throw new Exception("This state doesn't exist: " + p_to);
            }

            var transition = Transitions.First(p_transition =>
                p_transition.OriginState == m_states[p_from] && p_transition.TargetState == m_states[p_to]);
            transition.Processed += p_handler;
        }

        /// <summary>
        /// The origin is ignored; only the target is compared, by reference, with the pending one.
        /// </summary>
        private bool IsStateTargeted(ApplicationState p_origin, ApplicationState p_target)
        {
            return m_targetState != null && m_targetState == p_target;
        }

        /// <summary>
        /// Raised with the message from either transition into simulation when its check fails.
        /// </summary>
        public event Action<string> CheckSimulationFailed;
        private void OnCheckFailed(string p_message)
        {
            CheckSimulationFailed?.Invoke(p_message);
        }
    }
}
