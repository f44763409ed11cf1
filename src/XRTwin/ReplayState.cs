/*
 * Reporting-mode state used for replays. Entry duplicates the web services, applies the replay
 * layout, prepares players and the camera for reporting, and sets the global application mode to
 * REPORTING. Exit deletes the duplicates, stops the replay, resets the camera, sets the global
 * mode to PREPARATION and clears all keys.
 */
using System.Threading.Tasks;
using Interact.Locomotion;
using RalmeTor.Studio;
using SceneCameraManager = XRTwin.AppLogic.Scene.Cameras.SceneCameraManager;

namespace XRTwin
{
    public class ReplayState : ApplicationState
    {
        private PlayerController m_playerController;
        private SceneObjectController m_sceneController;
        private ReplayController m_replayController;
        
        private SceneCameraManager m_sceneCameraManager;
        
        public ReplayState(XRApplicationMode p_mode) : base(p_mode)
        { }
        
        /// <summary>
        /// Must be called before the state is entered; entry and exit use these references.
        /// </summary>
        public void Initialize(PlayerController p_playerController, SceneObjectController p_sceneController, 
            ReplayController p_replayController, SceneCameraManager p_sceneCameraManager)
        {
            m_playerController = p_playerController;
            m_sceneController = p_sceneController;
            m_replayController = p_replayController;
            m_sceneCameraManager = p_sceneCameraManager;
        }
        
        public override async Task OnEnterAsync()
        {
            // The duplicates created here are deleted first thing on exit.
            WebserviceManager.CreateAllWsDuplicates();
            m_replayController.ApplyReplayLayout();
            m_playerController.PreparePlayerForReporting();
            m_sceneCameraManager.OnReportingEnter();
            // Sets the global mode before the base entry runs.
            ApplicationManager.CurrentMode = ApplicationManager.ApplicationMode.REPORTING;

            base.OnEnterAsync();
        }

        public override async Task OnExitAsync()
        {
            WebserviceManager.DeleteAllWsDuplicates();
            m_replayController.StopReplay();
            m_sceneCameraManager.OnStateExit();
            // Exit always sets PREPARATION, whatever the global mode was before reporting was
            // entered.
            ApplicationManager.CurrentMode = ApplicationManager.ApplicationMode.PREPARATION;
            // the replay's keys go with it (a replay's load adds its keys to those held)
            KeysComponent.ClearAll();

            base.OnExitAsync();
        }
    }
}
