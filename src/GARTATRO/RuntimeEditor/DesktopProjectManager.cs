/*
 * Keeps a root folder of project subfolders and runs at most one project task at a time.
 * UpdateProjectFolder lists the subfolders, passes each through ValidateProject and CleanProject,
 * and then calls FetchProjects. RunWorker wraps a task in a Worker, subscribes to its start,
 * progress and completion events, and relays them as the manager's own events. The worker and its
 * cancellation flag exist only while a task runs. OnCompleted clears both, and CancelOperation
 * sets the flag that the task polls.
 */
namespace GARTATRO.RuntimeEditor {
    using System;
    using System.Collections.Generic;
    using System.IO;

    using UnityEngine;

    using GARTATRO.Tasks;


    // Responsible handling the project folder.
    public abstract class DesktopProjectManager : ScriptableObject {
        #region [Enums]

        /// <summary>
        /// Mode carried by each task and echoed in the event args; the manager itself never
        /// branches on it.
        /// </summary>
        public enum ProjectTask {
            CREATE,
            IMPORT,
            EXPORT,
            ARCHIVE,
            DELETE,
            DUPLICATE
        }

        #endregion [Enums]


        #region [Fields]

        [SerializeField] protected string m_rootDirectory;
        [SerializeField] protected string m_archiveExtension;
        /// <summary>
        /// Folder names only, not full paths; created in OnEnable and rebuilt by
        /// UpdateProjectFolder.
        /// </summary>
        protected List<string> m_projectFolders;

        /// <summary>
        /// Set by RunWorker and reset to null in OnCompleted; non-null only while a task is in
        /// flight.
        /// </summary>
        private Worker m_worker;
        private DesktopTaskCancellation m_projectTaskCancellation;

        /// <summary>
        /// A worker that exists but is not in the Running state counts as no task running.
        /// </summary>
        public bool HasProjectTaskRunning {
            get => m_worker != null &&
                m_worker.State == WorkerState.Running;
        }

        #endregion [Fields]


        #region [Events]

        public event ProjectTaskStartedHandler ProjectTaskStarted;
        public event ProjectTaskProgressedHandler ProjectTaskProgressed;
        public event ProjectTaskCompletedHandler ProjectTaskEnded;

        #endregion [Events]


        #region [Properties]

        public string ArchiveExtension { get => m_archiveExtension; }

        // The root directory containing the all the project files
        // also the value is retrievable/ settable from the editor
        // preference
        // ReSharper disable once UnusedMember.Global
        public string RootDirectory {
            get => m_rootDirectory;
            // A path that does not exist is ignored silently; a valid one is saved to PlayerPrefs
            // first and then stored.
            set {
                if(!Directory.Exists(value)) {
                    return;
                }

                PlayerPrefs.SetString("ProjectsRootDirectory",
                    value);
                m_rootDirectory = value;
            }
        }

        // All the project folders found in the root folder
        public IReadOnlyList<string> Projects { get => m_projectFolders; }

        #endregion [Properties]


        // ReSharper disable once AssignNullToNotNullAttribute
        public abstract void SaveProject(string p_project);
        // ReSharper disable once AssignNullToNotNullAttribute
        public abstract void LoadProject(string p_project);
        protected abstract void FetchProjects();


        /// <summary>
        /// Resets the runtime state each time the asset is enabled, so no worker or flag survives a
        /// reload.
        /// </summary>
        protected virtual void OnEnable() {
            m_projectFolders = new List<string>();
            m_worker = null;
            m_projectTaskCancellation = null;
        }


        // For populating the project directories in inspector
        // This should be called when the root Directory is changed
        public void UpdateProjectFolder() {
            // Cleared before the root check, so a missing root gives an empty list instead of
            // stale names.
            m_projectFolders.Clear();

            if(!Directory.Exists(m_rootDirectory)) {
                return;
            }

            IEnumerable<string> l_dirs = Directory.EnumerateDirectories(
                m_rootDirectory);

            foreach(string l_projectDir in l_dirs) {
                // Takes the last path segment, for example "root/abc" gives "abc".
                string l_projectName = Path.GetFileName(l_projectDir);

                // The base versions accept every folder and clean nothing; subclasses narrow this.
                if(ValidateProject(l_projectName)) {
                    CleanProject(l_projectName);
                    m_projectFolders.Add(l_projectName);
                }
            }

            // Runs after the list is complete, so subclasses see the final set of names.
            FetchProjects();
        }

        public void CancelOperation() {
            if(!HasProjectTaskRunning) {
                Debug.LogWarning("DesktopProject::CancelOperation: No task " +
                    "running currently.");
            } else {
                // Only sets the flag; the running task stops when it next checks it.
                m_projectTaskCancellation.IsCancellationRequested = true;
            }
        }

        // Gets the project path give the project name (which is subfolder
        // in the root folder
        public string GetProjectPath(string p_project) {
            // Only names that parse as a GUID produce a path; a name like "MyProject" returns an
            // empty string.
            bool l_isGuid = Guid.TryParse(p_project, out _);
            return l_isGuid ?
                Path.GetFullPath(Path.Combine(m_rootDirectory, p_project)) :
                string.Empty;
        }


        protected virtual void CleanProject(string p_project) { }
        protected virtual bool ValidateProject(string p_project) { return true; }

        # region [For Tasks]

        /// <summary>
        /// Relies on the sender being the Worker this handler was attached to, whose Task
        /// implements IProjectTask.
        /// </summary>
        private void OnStarted(object p_sender, EventArgs p_args) {
            Worker l_worker = p_sender as Worker;
            IProjectTask l_task = l_worker.Task as IProjectTask;
            ProjectTaskStarted?.Invoke(this,
                new ProjectTaskEventArgs(l_task, l_task.TaskMode)
            );
        }

        private void OnProgressed(object p_sender, TaskProgressChangedEventArgs p_args) {
            Worker l_worker = p_sender as Worker;
            IProjectTask l_task = l_worker.Task as IProjectTask;
            ProjectTaskProgressed?.Invoke(this,
                new ProjectTaskProgressEventArgs(
                    l_task, l_task.TaskMode, p_args.Progress
                )
            );
        }

        /// <summary>
        /// State is cleared before ProjectTaskEnded is raised, so a listener can call RunWorker
        /// again from the handler without being blocked.
        /// </summary>
        private void OnCompleted(object p_sender, TaskCompletedEventArgs p_args) {
            m_worker.TaskStarted -= OnStarted;
            m_worker.TaskProgressChanged -= OnProgressed;
            m_worker.TaskCompleted -= OnCompleted;
            m_worker = null;
            m_projectTaskCancellation = null;

            // The task is read from the sender because m_worker is already null by this point.
            Worker l_worker = p_sender as Worker;
            IProjectTask l_task = l_worker.Task as IProjectTask;
            ProjectTaskEnded?.Invoke(this,
                new ProjectTaskEventArgs(l_task, l_task.TaskMode)
            );
        }

        # endregion [For Tasks]


        protected void RunWorker(IProjectTask p_task) {
            // A second request while a task runs is dropped without notice.
            if(HasProjectTaskRunning) {
                return;
            }

            m_worker = new Worker(p_task);
            // Handlers are attached before Execute so the start event is not missed.
            m_worker.TaskStarted += OnStarted;
            m_worker.TaskProgressChanged += OnProgressed;
            m_worker.TaskCompleted += OnCompleted;
            // A new flag for each run keeps an earlier cancel from carrying over.
            m_projectTaskCancellation = new DesktopTaskCancellation {
                IsCancellationRequested = false
            };
            m_worker.Execute(m_projectTaskCancellation);
        }
    }
}
