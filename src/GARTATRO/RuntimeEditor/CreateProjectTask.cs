/*
 * Creates the project's folder at Project.Path. Directory.CreateDirectory also builds any missing
 * parent folders and does nothing if the folder already exists.
 */
namespace GARTATRO.RuntimeEditor {
    using System.IO;

    using GARTATRO.Tasks;


    public class CreateProjectTask<T> : DesktopProjectTask<T>
        where T : IDesktopProject
    {
        public CreateProjectTask(DesktopProjectManager.ProjectTask p_mode) :
            base(p_mode) { }

        public override void Execute(ITaskCancellation p_cancel) {
            Directory.CreateDirectory(Project.Path);
        }
    }
}
