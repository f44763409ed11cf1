/*
 * Creates a project's folder layout on disk. Execute signals the start, creates the project root
 * and its screenshots, assets and replays folders, then reports success.
 */
using System.IO;
using GARTATRO.RuntimeEditor;
using GARTATRO.Tasks;

namespace XRTwin
{
    public class CreateXRTwinProjectTask : DesktopProjectTask<XRTwinProject>
    {
        private SceneObjectController m_sceneController;

        public CreateXRTwinProjectTask(DesktopProjectManager.ProjectTask p_mode, SceneObjectController p_sceneController)
            : base(p_mode)
        {
            m_sceneController = p_sceneController;
        }

        public event TaskStartedHandler TaskStarted;
        public event TaskCompletedHandler TaskCompleted;
        public event TaskProgressChangedHandler TaskProgressChanged;

        public override void Execute(ITaskCancellation p_cancel)
        {
            OnTaskStarted();

            var l_dirInfo = new DirectoryInfo(Project.Path);
            // Directory.CreateDirectory also creates missing parent folders and does nothing for
            // folders that already exist, so re-running the task on an existing project keeps its
            // contents.
            Directory.CreateDirectory(Project.Path);
            Directory.CreateDirectory(Project.ScreenshotsPath);
            Directory.CreateDirectory(Project.AssetsPath);
            Directory.CreateDirectory(Project.ReplaysPath);


            // Success is reported as soon as all four calls return; if any of them throws, the
            // method leaves before reaching this line.
            OnTaskCompleted(GARTATRO.Tasks.TaskState.Success);
        }
    }
}
