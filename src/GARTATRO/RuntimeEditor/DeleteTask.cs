/*
 * Deletes a project folder recursively. Progress is reported once per deleted file, and
 * cancellation is checked on entry to each directory. The task ends as Completed, or as Aborted if
 * a cancel was seen partway through.
 */
namespace GARTATRO.RuntimeEditor {
    using System.IO;

    using GARTATRO.Tasks;


    public class DeleteTask<T> : DesktopProjectTask<T>
        where T : IDesktopProject
    {
        public DeleteTask(DesktopProjectManager.ProjectTask p_mode) :
            base(p_mode) { }

        public override void Execute(ITaskCancellation p_cancel) {
            OnTaskStarted();
            OnTaskCompleted(
                RemoveDirectories(Project.Path, p_cancel) ?
                TaskState.Completed : TaskState.Aborted
            );
        }

        /// <summary>
        /// Returns false only when it sees the cancel flag on entry to some directory, so a cancel
        /// takes effect between directories rather than between files. A path that no longer exists
        /// counts as success.
        /// </summary>
        private bool RemoveDirectories(string p_dirPath,
                ITaskCancellation p_cancel) {
            if(p_cancel.IsCancellationRequested) {
                return false;
            } else {
                if(Directory.Exists(p_dirPath)) {
                    DirectoryInfo l_directory = new(p_dirPath);
                    FileInfo[] l_files = l_directory.GetFiles();
                    DirectoryInfo[] l_subDirectories =
                        l_directory.GetDirectories();

                    foreach(FileInfo l_file in l_files) {
                        File.Delete(l_file.FullName);
                        // Each deletion adds one step of progress on the main thread, measured
                        // against the file count taken when Project was set.
                        MainThreadOperator.Invoke(IncrementProgress);
                    }

                    foreach(DirectoryInfo l_subDirectory in l_subDirectories) {
                        if(!RemoveDirectories(l_subDirectory.FullName,
                            p_cancel)) {
                            return false;
                        }
                    }

                    // When every subdirectory has returned true, this recursive delete removes the
                    // now empty tree along with the folder itself.
                    Directory.Delete(p_dirPath, true);
                }
                return true;
            }
        }
    }
}
