/*
 * Event payloads that identify the task and its mode. The progress variant adds the value the
 * worker reported.
 */
namespace GARTATRO.RuntimeEditor {
    using System;

    using GARTATRO.Tasks;


    // Eventarg for: ProjectTaskStarted, ProjectTaskEnded
    public class ProjectTaskEventArgs {
        public DesktopProjectManager.ProjectTask TaskMode { get; }
        public IProjectTask ProjectTask { get; }


        public ProjectTaskEventArgs(IProjectTask p_projectTask,
                DesktopProjectManager.ProjectTask p_taskMode) {
            ProjectTask = p_projectTask;
            TaskMode = p_taskMode;
        }
    }


    // Eventarg for Task Progress
    public class ProjectTaskProgressEventArgs : ProjectTaskEventArgs {
        /// <summary>
        /// Passed through unchanged from the worker's TaskProgressChangedEventArgs by the manager.
        /// </summary>
        public float Progress { get; }

        public ProjectTaskProgressEventArgs(IProjectTask p_projectTask,
                DesktopProjectManager.ProjectTask p_taskMode,
                float p_progress) : base(p_projectTask, p_taskMode) {
            Progress = p_progress;
        }
    }
}
