/*
 * Copies a project folder recursively into a sibling folder named by Target. Files named after the
 * source folder are renamed after the target folder. On cancel the partial copy is deleted and the
 * task ends as Aborted.
 */
namespace GARTATRO.RuntimeEditor {
    using System.IO;

    using GARTATRO.Tasks;


    public class DuplicateTask<T> : DesktopProjectTask<T>
        where T : IDesktopProject
    {
        public DuplicateTask(DesktopProjectManager.ProjectTask p_mode) :
            base(p_mode) { }

        public override void Execute(ITaskCancellation p_cancel) {
            OnTaskStarted();
            DirectoryInfo l_source = new(Project.Path);
            // Source "root/A" with Target "B" gives "root/B"; Target must be set before Execute.
            string l_newTarget = Path.Combine(l_source.Parent.FullName, Target);
            DirectoryInfo l_target = new(l_newTarget);

            bool l_success = RecursiveCopy(l_source, l_target, p_cancel);
            if(!l_success) {
                // Only a failed or cancelled copy removes the target folder, so that no
                // half-copied project is left behind.
                if(Directory.Exists(l_newTarget)) {
                    Directory.Delete(l_newTarget, true);
                }
            }

            OnTaskCompleted(l_success ?
                TaskState.Completed : TaskState.Aborted);
        }

        private bool RecursiveCopy(DirectoryInfo p_source,
                DirectoryInfo p_target, ITaskCancellation p_cancel) {
            // Cancellation is checked on entry to each directory and again after its files are
            // copied.
            if(p_cancel.IsCancellationRequested) {
                return false;
            }

            // Subfolders already exist here, because the caller created them through
            // CreateSubdirectory; CreateDirectory then does nothing.
            Directory.CreateDirectory(p_target.FullName);
            // The folder's own name, used to spot files named after it.
            string sourceNameWithoutExtension = p_source.Name;
            foreach(FileInfo l_fileInfo in p_source.GetFiles()) {
                string l_targetPath = Path.Combine(p_target.FullName,
                    l_fileInfo.Name);
                
                // Byte progress is passed to AddIntermediateProgress on the main thread, and the
                // cancel flag is handed to the copy as a check function.
                GARTATRO.Tools.Utility.CopyWithProgress(l_fileInfo.FullName, l_targetPath,
                    bytesCopied => MainThreadOperator.Invoke(() => 
                        AddIntermediateProgress(bytesCopied)
                    ),
                    () => p_cancel.IsCancellationRequested
                );
                
                // For example, "A/A.json" is copied to "B/A.json" and then moved to "B/B.json",
                // keeping the text from the last dot as the extension.
                if(Path.GetFileNameWithoutExtension(l_targetPath) ==
                    sourceNameWithoutExtension) {
                    string l_extension = l_targetPath.Substring(
                        l_targetPath.LastIndexOf(".",
                        System.StringComparison.Ordinal));
                    File.Move(l_targetPath, Path.Combine(p_target.FullName,
                        p_target.Name + l_extension));
                }
                // One progress step per file, after any rename.
                MainThreadOperator.Invoke(IncrementProgress);
            }

            if(p_cancel.IsCancellationRequested) {
                return false;
            }

            // Each subfolder is copied into a matching subfolder of the target, and the first
            // failure stops the rest.
            foreach(DirectoryInfo l_subDirectory in p_source.GetDirectories()) {
                if(!RecursiveCopy(l_subDirectory,
                        p_target.CreateSubdirectory(l_subDirectory.Name),
                        p_cancel)) {
                    return false;
                }
            }

            return true;
        }
    }
}
