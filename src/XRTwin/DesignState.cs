/*
 * Design-mode state. On entry it puts the camera into design mode, prepares players for design and
 * points the physics screenshot tool at the current project's screenshots folder. On exit it
 * resets the camera and undoes the player setup.
 */
using System.Threading.Tasks;
using Interact.Locomotion;
using Interact.Simulation;
using RalmeTor.Studio;
using XRTwin.AppLogic.Scene.Cameras;

namespace XRTwin
{
    public class DesignState : ApplicationState
    {
        private XRApplication m_application;
        private PlayerController m_playerController;
        private SceneObjectController m_sceneController;
        private XRTwinProjectManager m_projectManager;

        private SceneCameraManager m_sceneCameraManager;

        public DesignState(XRApplicationMode p_mode) : base(p_mode)
        { }
        
        /// <summary>
        /// Must be called before the state is entered, since entry and exit use the stored
        /// references.
        /// </summary>
        public void Initialize(XRApplication p_application, PlayerController p_playerController, SceneObjectController p_sceneController, 
            XRTwinProjectManager p_projectManager, SceneCameraManager p_sceneCameraManager)
        {
            m_application = p_application;
            m_playerController = p_playerController;
            m_sceneController = p_sceneController;
            m_projectManager = p_projectManager;

            m_sceneCameraManager = p_sceneCameraManager;
        }

        public override async Task OnEnterAsync()
        {
            m_sceneCameraManager.OnDesignEnter();

            m_playerController.PreparePlayerForDesign();

            // Reads the current project from the project manager, so a project must already be
            // open when design is entered.
            InteractPhysicsManager.Instance.Screener.FolderPath = m_projectManager.CurrentProject.ScreenshotsPath;
            
            base.OnEnterAsync();
        }

        public override async Task OnExitAsync()
        {
            // Camera exit is done before the player is reset, the reverse of the entry order.
            m_sceneCameraManager.OnStateExit();
            
            m_playerController.ResetPlayerFromDesign();
            base.OnExitAsync();
        }
    }
}
