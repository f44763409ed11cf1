/*
 * Provides the shared lifecycle for loaders of a single resource type. Configure stores the source
 * path and runs DoConfigure. Load stores the source and destination, marks the loader busy, raises
 * ImportStarted and then runs DoLoad either synchronously or on a background Worker. Subclasses
 * that call InitializeBackgroundWorker run DoLoad off the main thread; their progress and message
 * events are posted back to the main thread, and a completed task reports progress 1 and raises
 * FileLoaded. ImportEnded is raised through CleanUp and ImportFailed through OnImportFailed, and
 * both set m_done back to true.
 */
using GARTATRO.Tasks;
using GARTATRO.Tools;
using System;
using System.IO;

namespace XRTwin.Data
{
    /// <summary>
    /// Base class of IResourceLoader, manages the import of a single resource type. Handle the process pipeline which is already constraint (Import start -> import progress -> import end).
    /// </summary>
    public abstract class ResourceLoader : IResourceLoader
    {
        /// <summary>
        /// Set only by InitializeBackgroundWorker; null for loaders that run DoLoad synchronously.
        /// </summary>
        protected SimpleActionTask m_loaderTask;
        protected Worker m_LoaderWorker;

        /// <summary>
        /// Set together with m_error by OnImportFailed.
        /// </summary>
        protected bool m_hasError;
        protected ResourceError m_error;

        /// <summary>
        /// True while idle: it starts true, is cleared by Load and is set again by OnImportEnded or
        /// OnImportFailed.
        /// </summary>
        protected bool m_done;

        /// <summary>
        /// Decides whether Load runs DoLoad through the worker, and whether progress and message
        /// events are marshalled to the main thread.
        /// </summary>
        protected bool m_useLoaderBackgroundWorker;

        public abstract string[] Filter { get; }

        public abstract string[] SupportedFormats { get; }

        #region Events

        public event Action<IResourceLoader> ConfigurationDone;

        public event Action<IResourceLoader> ConfigurationAborted;

        public event Action<IResourceLoader> ImportStarted;

        public event Action<IResourceLoader> ImportEnded;

        public event Action<IResourceLoader> FileLoaded;

        public event Action<ResourceError> ImportFailed;

        public event Action<float> ProgressUpdated;

        public event Action<string> MessageUpdated;

        #endregion

        public string SourceFilePath { get; protected set; }

        /// <summary>
        /// Destination on disk (Full Path)
        /// </summary>
        public string DestinationPath { get; set; }

        public bool IsTaskDone => m_done;

        public bool HasError => m_hasError;

        public ResourceError Error => m_error;

        public virtual string FileType { get; }

        public string Header { get; }

        public string Title { get; }

        public virtual bool IsConfigurationRequired => false;

        public Action CancelAction { get; protected set; }

        #region Constructor

        /// <summary>
        /// Header is derived from the file type, so 'Video' gives 'Video Import'; m_error starts
        /// with empty strings instead of null fields.
        /// </summary>
        protected ResourceLoader(string p_fileType, string p_title)
        {
            FileType = p_fileType;
            Header = FileType + " Import";
            Title = p_title;
            m_hasError = false;
            m_error = new ResourceError() { title = string.Empty, message = string.Empty, contents = string.Empty };
            m_done = true;

        }
        #endregion

        #region Methods

        protected void CopyFileIntoAsset(string p_destination)
        {
            // When DestinationPath is not an existing folder, nothing is copied and no error is
            // raised.
            if (!Directory.Exists(DestinationPath))
            {
                return;
            }

            // Since this method is called in a Thread, Async can be removed and still working without blocking UI
            Utility.CopyWithProgress(SourceFilePath, p_destination, OnProgressUpdated);
        }

        /// <summary>
        /// Sanitises the source file name with diacritic removal and an ASCII filter, then places
        /// it inside DestinationPath.
        /// </summary>
        protected virtual string GetImportedFilePath()
        {
            string l_fileName = Path.GetFileName(SourceFilePath);
            l_fileName = PathUtils.RemoveDiacritics(l_fileName);
            l_fileName = PathUtils.GetValidAsciiString(l_fileName);
            l_fileName = Path.Combine(DestinationPath, l_fileName);

            return l_fileName;
        }

        /// <summary>
        /// Has to be called before Load, for example from a subclass constructor, because Load only
        /// checks m_useLoaderBackgroundWorker to choose the worker.
        /// </summary>
        protected void InitializeBackgroundWorker(Action p_action)
        {
            m_useLoaderBackgroundWorker = true;
            m_loaderTask = new SimpleActionTask(p_action);
            m_LoaderWorker = new Worker(m_loaderTask);
            m_LoaderWorker.TaskCompleted += (p_sender, p_args) =>
            {
                // Only the Completed status sets the bar to 1 and raises FileLoaded; any other
                // status raises nothing here.
                if (p_args.Status == TaskState.Completed)
                {
                    OnProgressUpdated(1);
                    OnFileLoaded();
                }
            };
        }
        #endregion

        /// <summary>
        /// Ends the import by raising ImportEnded, which also marks the loader done.
        /// </summary>
        public void CleanUp()
        {
            OnImportEnded();
        }

        /// <summary>
        /// Configures the resource loader.
        /// </summary>
        public void Configure(string p_file)
        {
            SourceFilePath = p_file;
            DoConfigure();
        }

        /// <summary>
        /// Load the resource into the project.
        /// </summary>
        public void Load(string p_file, string p_destination)
        {
            // The paths are set and m_done is cleared before ImportStarted fires, so listeners
            // already see the new state.
            SourceFilePath = p_file;
            DestinationPath = p_destination;
            m_done = false;
            OnImportStarted();

            // Start Importing Resource
            if (m_useLoaderBackgroundWorker)
            {
                // The worker runs without a cancellation token.
                m_LoaderWorker.Execute(TaskCancellation.Empty);
            }
            else
            {
                DoLoad();
            }
        }

        /// <summary>
        /// Conduct the configuration here.
        /// </summary>
        protected virtual void DoConfigure() { }

        /// <summary>
        /// Procedures concerning the resource importation.
        /// </summary>
        protected abstract void DoLoad();

        protected void UpdateProgress(float p_value)
        {
            OnProgressUpdated(p_value);
        }

        protected void UpdateMessage(string p_message)
        {
            OnMessageUpdated(p_message);
        }

        #region Call backs

        protected void OnConfigurationDone()
        {
            ConfigurationDone?.Invoke(this);
        }

        protected void OnConfigurationAborted()
        {
            ConfigurationAborted?.Invoke(this);
        }
        /// <summary>
        /// Should be called when the import starts
        /// </summary>
        protected virtual void OnImportStarted()
        {
            ImportStarted?.Invoke(this);
        }

        protected virtual void OnImportEnded()
        {
            m_done = true;
            ImportEnded?.Invoke(this);
        }

        /// <summary>
        /// Callback invoke when a file is loaded successfully
        /// </summary>
        protected virtual void OnFileLoaded()
        {
            FileLoaded?.Invoke(this);
        }

        protected virtual void OnImportFailed(string p_message, string p_content)
        {
            m_done = true;
            m_hasError = true;
            m_error = new ResourceError() { title = "Import failed", message = p_message, contents = p_content };
            ImportFailed?.Invoke(m_error);
        }

        /// <summary>
        /// Callback invoke when loader progress is updating
        /// </summary>
        protected virtual void OnProgressUpdated(float p_progress)
        {
            // When DoLoad runs on the worker thread, the event is posted to the main thread
            // through the task, so handlers that touch the UI run there.
            if (m_useLoaderBackgroundWorker)
            {
                m_loaderTask.MainThreadOperator(() => ProgressUpdated?.Invoke(p_progress));
            }
            else
            {
                ProgressUpdated?.Invoke(p_progress);
            }
        }

        protected virtual void OnMessageUpdated(string p_message)
        {
            if (m_useLoaderBackgroundWorker)
            {
                m_loaderTask.MainThreadOperator(() => MessageUpdated?.Invoke(p_message));
            }
            else
            {
                MessageUpdated?.Invoke(p_message);
            }
        }
        #endregion
    }
}
