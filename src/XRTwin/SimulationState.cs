/*
 * Simulation state. On entry it saves player postures, prepares players and the camera, picks the
 * starting tool, duplicates the web services and separates the assembly layers. It then awaits
 * recording the current scenario state as the initial one before asking the simulation to start.
 * On exit it awaits the simulation stop first, then restores the camera and players, awaits
 * resetting the assembly scenarios, cleans the layers and web service duplicates, and clears
 * paintings and measures.
 */
using System.Threading.Tasks;
using Interact.Locomotion;
using Interact.Simulation;
using RalmeTor.Studio;
using XRTwin.AppLogic.Scene.Cameras;
using XRTwin.Physics.UI;

namespace XRTwin
{
    public class SimulationState : ApplicationState
    {
        private PlayerController m_playerController;
        private SceneObjectController m_sceneController;
        private ScenarioController m_scenarioController;
        private SimulationController m_simulationController;
        private XRApplication m_application;

        private ToolsController m_toolsController;

        private SceneCameraManager m_sceneCameraManager;

        public SimulationState(XRApplicationMode p_mode) : base(p_mode)
        { }
        
        /// <summary>
        /// Must be called before the state is entered; entry and exit use these references.
        /// </summary>
        public void Initialize(PlayerController p_playerController, SceneObjectController p_sceneController, 
            SimulationController p_simulationController, ScenarioController p_scenarioController, 
            XRApplication p_application, ToolsController p_toolsController, SceneCameraManager p_sceneCameraManager)
        {
            m_application = p_application;
            m_playerController = p_playerController;
            m_sceneController = p_sceneController;
            m_simulationController = p_simulationController;
            m_scenarioController = p_scenarioController;
            m_application = p_application;
            m_toolsController = p_toolsController;

            m_sceneCameraManager = p_sceneCameraManager;
        }

        public override async Task OnEnterAsync()
        {
            // Postures are saved before the player is prepared, so ResetPlayersPostures on exit
            // restores the postures from before the simulation.
            m_playerController.SavePlayersPostures();
            m_playerController.PreparePlayerForSimulation();

            m_sceneCameraManager.OnSimulationEnter();

            // The desktop manipulator is chosen only when this instance is the host or has no
            // network and at least one player is on desktop. In every other case, including
            // network clients, the tool returns to selection.
            if ((m_application.CurrentNetworkMode == NetworkMode.HOST || m_application.CurrentNetworkMode == NetworkMode.NONE) &&
                m_playerController.IsAnyPlayerDesktop)
                m_toolsController.ActiveToolDesktopManipulator();
            else
                m_toolsController.BackToSelection();

            WebserviceManager.CreateAllWsDuplicates();
            ScenarioManager.SeparateAssemblyLayers();
            
            // The initial state is recorded after the layers are separated and the duplicates
            // created, and before the simulation is asked to start.
            await m_scenarioController.SetCurrentStateAsInitStateAsync();
            m_simulationController.StartSimulationWhenReady();

            base.OnEnterAsync();
        }

        public override async Task OnExitAsync()
        {
            // The simulation is stopped and awaited before any player, scenario or layer reset.
            await m_simulationController.StopSimulation();
            
            m_sceneCameraManager.OnStateExit();
            
            m_playerController.AvoidMotionSickness();
            m_playerController.ResetPlayerFromSimulation();
            m_playerController.ResetPlayersPostures();
            
            // Assembly scenarios are reset before their layers are cleaned.
            await m_scenarioController.ResetAllAssemblyScenarios();
            ScenarioManager.CleanAssemblyLayers();
            WebserviceManager.DeleteAllWsDuplicates();

            InteractPhysicsManager.Instance.Painter
                .CleanAllPaintings();
            InteractPhysicsManager.Instance.Ruler.DeleteAllMeasures();
            base.OnExitAsync();
        }
    }
}
