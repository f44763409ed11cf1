/*
 * Runs a project import, export or archive operation through ArchiveHelper and turns SharpZipLib
 * progress events into task progress. The constructor wires the FastZipEvents callbacks once, and
 * Execute stores the cancellation token before calling the helper, because ShouldContinue reads
 * that token while the archive work runs. Progress callbacks are passed to the main thread through
 * MainThreadOperator. When the task ends as Aborted, OnTaskCompleted removes whatever partial
 * output the chosen mode may have left.
 */
namespace GARTATRO.RuntimeEditor {
    using System;
    using System.IO;

    using ICSharpCode.SharpZipLib.Core;
    using ICSharpCode.SharpZipLib.Zip;

    using UnityEngine;

    using GARTATRO.Tasks;
    using GARTATRO.Utility;


    public class ImportExportTask<T> : DesktopProjectTask<T> where T : IDesktopProject {
        private readonly FastZipEvents m_events;
        /// <summary>
        /// Set at the start of each Execute; ShouldContinue reads it, so it must be assigned before
        /// any helper call.
        /// </summary>
        private ITaskCancellation m_cancellation;


        public ImportExportTask(DesktopProjectManager.ProjectTask p_mode) :
                base(p_mode) {
            // ProcessFile advances progress by one step per file, and Progress feeds the fraction
            // done of the current file.
            m_events = new FastZipEvents {
                ProcessFile = OnCompletedFile,
                Progress = OnCurrentFileProgress
            };
        }


        public override void Execute(ITaskCancellation p_cancel) {
            m_cancellation = p_cancel;

            // A TaskMode other than these three runs no archive work and still reports Completed
            // unless cancellation was requested.
            switch(TaskMode) {
                case DesktopProjectManager.ProjectTask.IMPORT: 
                    // Target is the archive path here; it is extracted into the project's parent
                    // folder, next to existing projects.
                    ArchiveHelper.ImportFolder(
                        Target,
                        Directory.GetParent(Project.Path).FullName,
                        m_events,
                        ShouldContinue
                    );
                    break;

                case DesktopProjectManager.ProjectTask.EXPORT: // export / save
                    // Here Project.Path is the source folder and Target is the output file path.
                    ArchiveHelper.ExportFolder(
                        Project.Path,
                        Target,
                        m_events,
                        ShouldContinue
                    );
                    break;

                case DesktopProjectManager.ProjectTask.ARCHIVE:
                    ArchiveHelper.ArchiveFolder(
                        Project.Path,
                        Target,
                        m_events,
                        ShouldContinue
                    );
                    break;
            }

            // State comes from the cancellation flag after the helper returns, not from what the
            // helper did.
            OnTaskCompleted(p_cancel.IsCancellationRequested ?
                TaskState.Aborted : TaskState.Completed);
        }

        /// <summary>
        /// After Aborted, the partial output is removed: an import deletes the extracted top
        /// folder, while an export or archive deletes the target file.
        /// </summary>
        protected override void OnTaskCompleted(TaskState p_state) {
            base.OnTaskCompleted(p_state);

            if(p_state != TaskState.Aborted) { return; }

            switch(TaskMode) {
                case DesktopProjectManager.ProjectTask.IMPORT: {
                        // The archive is reopened only to learn its top folder name; with zero
                        // entries nothing is deleted.
                        ZipFile l_projectZip = new(Target);
                        if(l_projectZip.Count > 0) {
                            // The first entry's leading path segment is taken as the project
                            // folder name inside the archive.
                            string l_projectName = l_projectZip[0].
                                Name.Split('/', '\\')[0];

                            string l_tempPath = Path.Combine(
                                Directory.GetParent(Project.Path).FullName, l_projectName);
                            Debug.Log(l_tempPath);
                            if(Directory.Exists(l_tempPath)) {
                                Directory.Delete(l_tempPath, true);
                            }
                        }
                        l_projectZip.Close();
                    }
                    break;

                case DesktopProjectManager.ProjectTask.EXPORT:
                case DesktopProjectManager.ProjectTask.ARCHIVE:
                    if(File.Exists(Target)) {
                        File.Delete(Target);
                    }
                    break;
            }
        }

        private bool ShouldContinue() {
            // The helper polls this and stops once it returns false after a cancellation request.
            return !m_cancellation.IsCancellationRequested;
        }

        private void OnCompletedFile(object p_sender, EventArgs p_args) {
            MainThreadOperator.Invoke(IncrementProgress);
        }

        private void OnCurrentFileProgress(object p_sender,
                ProgressEventArgs p_args) {
            // PercentComplete is 0 to 100; dividing by 100 gives the 0 to 1 fraction
            // AddIntermediateProgress expects.
            MainThreadOperator.Invoke(() => AddIntermediateProgress(
                p_args.PercentComplete / 100));
        }
    }
}
