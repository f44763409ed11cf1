/*
 * Launcher state. On entry it clears the application's data model, subscribes the replay
 * controller to replay loading, puts the camera into launcher mode and asks Unity to unload unused
 * assets. On exit it unsubscribes and resets the camera.
 */
using System.Threading.Tasks;
using Interact.Locomotion;
using RalmeTor.Studio;
using XRTwin.AppLogic.Scene.Cameras;

namespace XRTwin
{
    public class LauncherState : ApplicationState
    {
        private XRApplication m_application;
        private ReplayController m_replayController;
        private SceneCameraManager m_sceneCameraManager;

        public LauncherState(XRApplicationMode p_mode) : base(p_mode)
        {
        }

        /// <summary>
        /// Must be called before the state is entered; entry and exit use these references.
        /// </summary>
        public void Initialize(XRApplication p_application, ReplayController p_replayController, SceneCameraManager p_sceneCameraManager)
        {
            m_application = p_application;
            m_replayController = p_replayController;
            m_sceneCameraManager = p_sceneCameraManager;
        }

        public override async Task OnEnterAsync()
        {
            m_application.DataModel.Clear();
            // The replay-loaded subscription lasts only while in the launcher; exit removes it.
            m_replayController.SubscribeReplayLoaded();
            m_sceneCameraManager.OnLauncherEnter();
            // Runs after the data model is cleared, so unloading happens once that content is
            // dropped.
            UnityEngine.Resources.UnloadUnusedAssets();

            base.OnEnterAsync();
        }

        public override async Task OnExitAsync()
        {
            m_replayController.UnsubscribeReplayLoaded();
            m_sceneCameraManager.OnStateExit();

            base.OnExitAsync();
        }
    }
}
