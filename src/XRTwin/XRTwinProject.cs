/*
 * Models XRTwin projects stored on disk and manages them as a list. XRTwinProject holds the paths
 * of one project folder, reads the project's version from its data file, and writes its metadata
 * stamped with the running application's version. XRTwinProjectManager builds one entry per
 * project folder, with all paths derived from the project's guid, and fills each entry's metadata
 * from the binary data file, falling back to the scene file's XML header. Create, delete, import,
 * export, archive and duplicate each hand a reusable task object to RunWorker. A duplicate is
 * finalised in OnTaskEnded. Two dirty flags, one from the undo history and one set by callers, are
 * combined into IsDirty, and ProjectStatusChanged is raised only when that combined value changes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using GARTATRO.RuntimeEditor;
using GARTATRO.Tools;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Object = System.Object;

namespace XRTwin
{
    ///
    /// @class XRTwinProject
    /// 
    /// @brief
    /// Class to read data from a XRTwin project directory.
    ///
    public class XRTwinProject : IDesktopProject
    {
        private readonly string m_guid;

        public string Guid
        {
            get { return m_guid; }
        }

        public string Path { get; }

        private readonly XRTwinProjectMetadata m_metadata;
        
        public XRTwinProjectMetadata Metadata
        {
            get { return m_metadata; }
        }

        public string ScenePath { get; }
        public string DataPath { get; }
        public string AssetsPath { get; }
        public string ReplaysPath { get; }
        public string ScreenshotsPath { get; }

        /// <summary>
        /// Recomputed from the directory at Path on every read; nothing is cached.
        /// </summary>
        public long ProjectSize
        {
            get { return GARTATRO.Tools.Utility.GetDirectorySize(Path); }
        }

        /// <summary>
        /// Stays null when the data file is absent, until SaveMetadata stamps the application
        /// version.
        /// </summary>
        private Version m_version;

        public Version Version => m_version;

        /// <summary>
        /// The manager builds every path from the guid, so entries for the same guid always agree.
        /// Metadata starts as the blank constructor values and is filled in later by the caller.
        /// </summary>
        public XRTwinProject(string p_guid, string p_projectPath, string p_scenePath, string p_dataPath, string p_assetsPath, string p_replaysPath, string p_screenshotsPath)
        {
            m_guid = p_guid;
            m_metadata = new XRTwinProjectMetadata();
            Path = p_projectPath;
            ScenePath = p_scenePath;
            DataPath = p_dataPath;
            AssetsPath = p_assetsPath;
            ReplaysPath = p_replaysPath;
            ScreenshotsPath = p_screenshotsPath;
            m_version = null;
            
            // A project whose data file has not been written yet keeps a null version, which
            // CheckProjectCompatibility treats as PRIOR.
            if (File.Exists(DataPath))
            {
                m_version = XRTwin.Data.BinaryDeserializer.ReadVersion(DataPath);
            }
        }

        public void SaveMetadata()
        {
            // Only update the project metadata, keep everything else unchanged
            var path = DataPath;
            
            // Parsing application version
            var strVersion = Application.version;
            // Takes the first x.y.z run in the version string, e.g. "2.4.1f3" gives groups "2",
            // "4" and "1".
            var matches = Regex.Matches(strVersion, @"([0-9]*)\.([0-9]*)\.([0-9]*)").FirstOrDefault();

            if (matches == null)
            {
                Debug.LogError("BinarySerializer::SerializeScene: Could not parse Application version.");
            }
            
            // When nothing matches, the error is logged and the version falls back to 0.0.0.
            int b = matches != null? int.Parse(matches.Groups[1].Value) : 0;
            int d = matches != null? int.Parse(matches.Groups[2].Value) : 0;
            int e = matches != null? int.Parse(matches.Groups[3].Value) : 0;
            var projectVersion = new Version(b, d, e);

            // The in-memory version is updated before writing, so it matches what is stamped into
            // the file.
            m_version = projectVersion;

            // An empty data file is created first, so SerializeMetadata has a file whose metadata
            // it can replace.
            if (!File.Exists(path))
            {
                Data.BinarySerializer.CreateEmptyXRData(path, projectVersion);
            }

            Data.BinarySerializer.SerializeMetadata(path, m_metadata, projectVersion);
        }

        public override string ToString()
        {
            return $"XRTwinProject({m_guid}) : {Path}";
        }
    }


    ///
    /// @class XRTwinProjectManager
    ///
    /// @brief
    /// Manager for the user's XRTwin projects.
    ///
    [CreateAssetMenu(fileName = "XRProject", menuName = "XRTwin/XRTwin Project", order = 3)]
    public class XRTwinProjectManager : XRProjectManager
    {
        public enum ProjectVersionStatus
        {
            EQUAL, PRIOR, POST = 4,
        }
        
        public const string THUMBNAIL_FILE_NAME = "ProjectThumbnail.png";

        /// <summary>
        /// Supplies the graphics and physics values that CreateProject copies into a new project's
        /// metadata.
        /// </summary>
        [SerializeField] private Settings.ProjectSettings m_defaultSettings;
        [SerializeField] protected string m_assetsFolder;
        [SerializeField] protected string m_replayFolder;

        public string SelectedReplay { get; set; }

        public string AssetsFolder
        {
            get { return m_assetsFolder; }
        }

        public string ReplayFolder
        {
            get { return m_replayFolder; }
        }

        private RalmeTor.Studio.Metadata.MetadataSet m_tempMeta;

        private XRTwinProject m_project;

        private bool m_isDirty;

        /// <summary>
        /// The setter raises ProjectStatusChanged only on an actual change, so repeated refreshes
        /// with the same value stay silent.
        /// </summary>
        public bool IsDirty
        {
            get { return m_isDirty; }
            private set
            {
                if (value != m_isDirty)
                {
                    m_isDirty = value;
                    ProjectStatusChanged?.Invoke(m_isDirty);
                }
            }
        }

        /// <summary>
        /// Mirrors the undo service's IsDirty and is updated through RefreshHistoryIsDirty.
        /// </summary>
        private bool m_isHistoryDirty;

        /// <summary>
        /// Set by callers through IsProjectDirty for changes the undo history does not track.
        /// </summary>
        private bool m_isProjectDirty;

        /// <summary>
        /// Write-only; setting it recomputes IsDirty only when the value actually changes.
        /// </summary>
        public bool IsProjectDirty
        {
            set
            {
                if (value != m_isProjectDirty)
                {
                    m_isProjectDirty = value;
                    RefreshIsDirty();
                }
            }
        }

        public override string CurrentProjectID
        {
            get
            {
                if (m_project != null)
                {
                    return m_project.Guid;
                }

                return String.Empty;
            }
            // An unknown guid sets the current project to null. The undo history is cleared and
            // its current state is saved as the new baseline, so the freshly opened project starts
            // clean.
            set
            {
                m_project = m_xrTwinProjects.FirstOrDefault(p_project => p_project.Guid == value);

                if (m_xrUndoService != null)
                {
                    m_xrUndoService.ClearSavedState();
                    m_xrUndoService.SaveState();
                }

                // The backing fields are written directly so that only one RefreshIsDirty runs,
                // and at most one ProjectStatusChanged is raised.
                m_isHistoryDirty = false;
                m_isProjectDirty = false;
                RefreshIsDirty();

                OnCurrentProjectChanged(m_project);
            }
        }

        public XRTwinProject CurrentProject
        {
            get { return m_project; }
        }

        private Data.XRUndoService m_xrUndoService;

        /// <summary>
        /// Subscribes to history changes so IsDirty follows undo and redo; OnDisable removes the
        /// subscription.
        /// </summary>
        public Data.XRUndoService XrUndoService
        {
            set
            {
                m_xrUndoService = value;
                if (m_xrUndoService != null)
                {
                    m_xrUndoService.HistoryStateChanged += RefreshHistoryIsDirty;
                }
            }
        }

        private List<XRTwinProject> m_xrTwinProjects;

        public IReadOnlyList<XRTwinProject> XRTwinProjects
        {
            get { return m_xrTwinProjects; }
        }

        /// <summary>
        /// OnEnable does not create this task, so it must be assigned before CreateProject runs.
        /// </summary>
        private DesktopProjectTask<XRTwinProject> m_createTask;

        public DesktopProjectTask<XRTwinProject> CreateTask
        {
            get { return m_createTask; }
            set { m_createTask = value; }
        }
        
        
        /// <summary>
        /// Event raised when the current project changes.
        /// 
        /// Passes the newly selected project, or null when no project is selected.
        /// </summary>
        public event Action<XRTwinProject> CurrentProjectChanged;
        
        /// <summary>
        /// Event raised when the project becomes dirty (needs to be saved), or clean (saved, or the changes were undone).
        ///
        /// If true, the project is dirty, if false, it is clean.
        /// </summary>
        public event Action<bool> ProjectStatusChanged;

        private DesktopProjectTask<XRTwinProject> m_deleteTask;
        private DesktopProjectTask<XRTwinProject> m_importTask;
        private DesktopProjectTask<XRTwinProject> m_exportTask;
        private DesktopProjectTask<XRTwinProject> m_archiveTask;
        private DesktopProjectTask<XRTwinProject> m_duplicateTask;

        /// <summary>
        /// Event raised when the current project is saved.
        /// </summary>
        public event Action<XRTwinProject> ProjectSaved;
        
        /// <summary>
        /// The projects root comes from PlayerPrefs, defaulting to an XRTwin folder under the
        /// user's Documents. The list and the reusable task objects are rebuilt on each enable.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();

            m_rootDirectory = PlayerPrefs.GetString("ProjectsRootDirectory", 
                                                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "XRTwin"));

            m_xrTwinProjects = new List<XRTwinProject>();

            m_tempMeta = null;
            m_isHistoryDirty = false;
            m_deleteTask = new DeleteTask<XRTwinProject>(DesktopProjectManager.ProjectTask.DELETE);
            m_importTask = new ImportExportTask<XRTwinProject>(DesktopProjectManager.ProjectTask.IMPORT);
            m_exportTask = new ImportExportTask<XRTwinProject>(DesktopProjectManager.ProjectTask.EXPORT);
            m_archiveTask = new ImportExportTask<XRTwinProject>(DesktopProjectManager.ProjectTask.ARCHIVE);
            m_duplicateTask = new DuplicateTask<XRTwinProject>(DesktopProjectManager.ProjectTask.DUPLICATE);

            // OnTaskEnded is detached in OnDisable, so enable and disable cycles do not stack
            // handlers.
            ProjectTaskEnded += OnTaskEnded;
        }

        protected void OnDisable()
        {
            if (m_xrUndoService != null)
            {
                m_xrUndoService.HistoryStateChanged -= RefreshHistoryIsDirty;
            }

            ProjectTaskEnded -= OnTaskEnded;
        }

        /// <summary>
        /// Requires the undo service to be assigned, because its IsDirty is read directly.
        /// </summary>
        public void RefreshHistoryIsDirty()
        {
            m_isHistoryDirty = m_xrUndoService.IsDirty;
            RefreshIsDirty();
        }

        /// <summary>
        /// An unknown guid is ignored. Otherwise the metadata is written, the caller-set flag is
        /// cleared, and the undo state is saved as the clean baseline. The history flag is then
        /// re-read, so IsDirty becomes false and ProjectSaved fires last.
        /// </summary>
        public override void SaveProject(string p_project)
        {
            XRTwinProject projectToSave = m_xrTwinProjects.FirstOrDefault(p_xrtwinProject => p_xrtwinProject.Guid == p_project);
            
            if (projectToSave == null)
            {
                return;
            }
            
            projectToSave.SaveMetadata();
            IsProjectDirty = false;
            // The undo service must be set here; saving its state is what makes its IsDirty report
            // clean.
            m_xrUndoService.SaveState();

            RefreshHistoryIsDirty();

            ProjectSaved?.Invoke(projectToSave);
        }
        
        /// <summary>
        /// Makes the project of this guid the current one (its scene is opened by SceneSerializationController).
        /// </summary>
        public override void LoadProject(string p_project)
        {
            CurrentProjectID = p_project;
        }

        // Helper functions to fetch XRAsset directory paths
        #region XRAsset Path functions
        private string GetReplayPath(string p_project)
        {
            // The folder names come from serialized fields and are joined onto the guid's project
            // folder.
            return Path.Combine(GetProjectPath(p_project), m_replayFolder);
        }
        
        private string GetAssetsPath(string p_project)
        {
            return Path.Combine(GetProjectPath(p_project), m_assetsFolder);
        }

        private string GetDataPath(string p_project)
        {
            // The binary data file always has this fixed name inside the project folder.
            return Path.Combine(GetProjectPath(p_project), "project.xrdata");
        }

        private string GetThumbnailPath(string p_project)
        {
            return Path.Combine(p_project, m_screenshotsFolder, THUMBNAIL_FILE_NAME);
        }

        private string GetScreenshotsPath(string p_project)
        {
            return Path.Combine(GetProjectPath(p_project), m_screenshotsFolder);
        }
        #endregion

        public void CreateProject()
        {
            // GetIncrementalName is given the names of all listed projects, so the default name is
            // compared against every existing one.
            CreateProject(IncrementDuplicateName("New Project"));
        }

        public void CreateProject(string p_name)
        {
            // The new guid is used both as the identity and, through CreateXrtwinProjectEntry, as
            // the basis of every path.
            string guid = System.Guid.NewGuid().ToString();

            XRTwinProject project = CreateXrtwinProjectEntry(guid);
            project.Metadata.Name = p_name;
            project.Metadata.Author = Environment.UserName;
            project.Metadata.Tags = "V1.0";
            project.Metadata.Description = String.Empty;
            project.Metadata.OpeningDate = DateTime.Now;
            project.Metadata.AutoCaptureThumbnail = true;
            project.Metadata.PreviewImage = THUMBNAIL_FILE_NAME;
            project.Metadata.LOD = m_defaultSettings.CurrentGraphicsSettings.levelOfDetail;
            project.Metadata.ShadowsEnabled = m_defaultSettings.CurrentGraphicsSettings.shadowsEnabled;
            project.Metadata.MeasureDetailed = m_defaultSettings.CurrentGraphicsSettings.measureDetail;
            project.Metadata.SnapMeasure = m_defaultSettings.CurrentGraphicsSettings.snapMeasure;
            project.Metadata.ShowContactArrows = m_defaultSettings.CurrentPhysicsSettings.showContactArrows;
            project.Metadata.Preset = m_defaultSettings.CurrentPhysicsSettings.preset;

            // The entry is listed before the worker runs, so it is visible immediately and its
            // name counts in later name increments.
            m_xrTwinProjects.Add(project);

            m_createTask.Project = project;
            RunWorker(m_createTask);
        }

        public void DeleteProject(XRTwinProject p_project)
        {
            // A missing project folder makes this a silent no-op, and no task is started.
            if (!Directory.Exists(p_project.Path))
            {
                return;
            }

            m_deleteTask.Project = p_project;
            RunWorker(m_deleteTask);
        }

        public void ImportProject(string p_zippedProject)
        {
            // Both the archive file and the projects root must exist, or nothing happens.
            if (!File.Exists(p_zippedProject)
                || !Directory.Exists(m_rootDirectory))
            {
                return;
            }

            FileInfo zippedInfo = new FileInfo(p_zippedProject);
            // The extension check is an exact, case-sensitive string comparison against "." plus
            // m_archiveExtension.
            if (!zippedInfo.Exists
                || !zippedInfo.Extension.Equals("." + m_archiveExtension))
            {
                return;
            }

            // A fresh guid gives the imported project its own folder, so an import never
            // overwrites an existing project.
            m_importTask.Project = CreateXrtwinProjectEntry(System.Guid.NewGuid().ToString());
            m_importTask.Target = zippedInfo.FullName;
            RunWorker(m_importTask);
        }

        public void ExportProject(XRTwinProject p_project, string p_targetDirectory, string p_zipName)
        {
            if (!Directory.Exists(p_project.Path) || !Directory.Exists(p_targetDirectory))
            {
                return;
            }

            m_exportTask.Project = p_project;
            // For example, directory "C:\out" and name "plant" give "C:\out\plant." followed by
            // m_archiveExtension, resolved to an absolute path.
            m_exportTask.Target = Path.GetFullPath(Path.Combine(p_targetDirectory, p_zipName + "." + m_archiveExtension));
            RunWorker(m_exportTask);
        }

        public void ArchiveProject(XRTwinProject p_project, string p_targetDirectory, string p_zipName)
        {
            if (!Directory.Exists(p_project.Path) || !Directory.Exists(p_targetDirectory))
            {
                return;
            }

            m_archiveTask.Project = p_project;
            m_archiveTask.Target = Path.GetFullPath(Path.Combine(p_targetDirectory, p_zipName + "." + m_archiveExtension));
            RunWorker(m_archiveTask);
        }

        public void DuplicateProject(XRTwinProject p_project)
        {
            if (!Directory.Exists(p_project.Path))
            {
                return;
            }

            m_duplicateTask.Project = p_project;
            // The duplicate's guid is passed as Target, and OnTaskEnded reads it back to build the
            // new entry.
            m_duplicateTask.Target = System.Guid.NewGuid().ToString();
            RunWorker(m_duplicateTask);
        }
        
        /// <summary>
        /// Check project compatibility with current app release.
        /// The output (p_applicationVersion) shows the current version of the app.
        /// </summary>
        /// <param name="p_project"></param>
        /// <param name="p_applicationVersion"></param>
        /// <returns></returns>
        public ProjectVersionStatus CheckProjectCompatibility(XRTwinProject p_project, out Version p_applicationVersion)
        {
            // Parsing application version
            var strVersion = Application.version;
            // Same parsing as SaveMetadata: the first x.y.z run is used, and 0.0.0 is used when
            // nothing matches.
            var matches = Regex.Matches(strVersion, @"([0-9]*)\.([0-9]*)\.([0-9]*)").FirstOrDefault();

            if (matches == null)
            {
                Debug.LogError("BinarySerializer::SerializeScene: Could not parse Application version.");
            }

            int b = matches != null ? int.Parse(matches.Groups[1].Value) : 0;
            int d = matches != null ? int.Parse(matches.Groups[2].Value) : 0;
            int e = matches != null ? int.Parse(matches.Groups[3].Value) : 0;
            p_applicationVersion = new Version(b, d, e);
            
            // Only major and minor are compared, and a project with no version counts as PRIOR.
            // For example, with the app at 1.3.0, a project at 1.2.5 is PRIOR.
            if (p_project.Version == null || p_project.Version.Major < p_applicationVersion.Major || (p_project.Version.Major == p_applicationVersion.Major && p_project.Version.Minor < p_applicationVersion.Minor))
            {
                return ProjectVersionStatus.PRIOR;
            }
            else if (p_project.Version == null || (p_project.Version.Major == p_applicationVersion.Major && p_project.Version.Minor == p_applicationVersion.Minor))
            {
                // Same major and minor, whatever the third number: a project at 1.3.9 with the app
                // at 1.3.0 is EQUAL.
                return ProjectVersionStatus.EQUAL;
            }

            // Anything newer in major, or same major with a higher minor, e.g. a project at 2.0.0
            // with the app at 1.3.0.
            return ProjectVersionStatus.POST;
        }

        private void OnTaskEnded(object p_sender, ProjectTaskEventArgs p_args)
        {
            // Only DUPLICATE needs extra work once a worker ends; other task modes fall through
            // untouched.
            switch (p_args.TaskMode)
            {
                case DesktopProjectManager.ProjectTask.DUPLICATE:
                    // The entry is built from the guid the duplicate task was given as Target, so
                    // its paths point at the copied folder.
                    XRTwinProject duplicatedTask = CreateXrtwinProjectEntry(p_args.ProjectTask.Target);
                    ReadProjectMetadata(duplicatedTask);
                    // The copied name is replaced with an incremented one, checked against all
                    // listed projects, so the copy's name is not taken from the source.
                    duplicatedTask.Metadata.Name = IncrementDuplicateName(duplicatedTask.Metadata.Name);
                    // Saving also stamps the copy with the current application version.
                    duplicatedTask.SaveMetadata();
                    break;
            }
        }

        /// <summary>
        /// Try getting a project instance
        /// </summary>
        /// <param name="p_projectId">Project uuid</param>
        /// <param name="p_project">The instance, if found</param>
        /// <returns></returns>
        public bool TryGetProjectInstance(string p_projectId, out XRTwinProject p_project)
        {
            // Returns the first entry with a matching guid; the out value is null when there is
            // none.
            p_project = m_xrTwinProjects.FirstOrDefault(p_instance => p_instance.Guid == p_projectId); 
            return p_project != null;
        }

        // Replay Meta Functions
        public bool ReadReplayMeta(string p_path, out RecordController.MetaDataRecord p_data)
        {
            RalmeTor.Studio.SceneProcessor.ReplayInfos infos = new RalmeTor.Studio.SceneProcessor.ReplayInfos();
            // A failed read leaves the record at its default value and returns false.
            if (RalmeTor.Studio.SceneProcessor.GetReplayInfosFromFile(p_path, infos))
            {
                // Missing duration, time or description keys come back as empty strings, not null.
                p_data.duration = (infos.metadata.GetMetadata("XRTwin_Duration") ?? "").ToString();
                p_data.lastModifiedTime = (infos.metadata.GetMetadata("XRTwin_LastModifiedTime") ?? "").ToString();
                p_data.description = (infos.metadata.GetMetadata("XRTwin_Description") ?? "").ToString();
                p_data.recordActivityNotes = null;
                var im = infos.metadata.GetMetadata("XRTwin_Activities_Notes");
                if (im != null)
                {
                    // Notes stay null when the key is absent, so a write of what was read leaves them absent (the
                    // timeline then lays its default activity); a non-byte-array value is passed on as null.
                    p_data.recordActivityNotes = new RecordActivityNotes();
                    ActivityNotesSerializer.Deserialize(im as byte[], p_data.recordActivityNotes, 0);  
                }
                
                Debug.Log($"Meta loaded : {p_data.duration}\n{p_data.lastModifiedTime}\n{p_data.description}\n{p_data.recordActivityNotes}");
                return true;
            }
            else
            {
                p_data = default;
                return false;
            }
        }
        
        public bool CheckReplayCompatibility(string p_project, string p_replay)
        {
            // The check runs against the scene file of the given project guid and the replay file
            // path.
            return RalmeTor.Studio.SceneProcessor.CheckCompatibilityFromFiles(GetScenePath(p_project), p_replay);
        }
        
        public void WriteElementRecordMeta(string p_replayPath, RecordController.MetaDataRecord p_data)
        {
            // The notes entry is added only when notes exist, so a record without notes carries
            // only the three text keys.
            RalmeTor.Studio.Metadata.MetadataSet meta = new  RalmeTor.Studio.Metadata.MetadataSet();
            meta.AddMetadata(p_data.duration, "XRTwin_Duration");
            meta.AddMetadata(p_data.lastModifiedTime, "XRTwin_LastModifiedTime");
            meta.AddMetadata(p_data.description, "XRTwin_Description");
            // The buffer is sized exactly by Size so Serialize fills it from offset 0. A record just ended has no
            // notes yet: its timeline lays its default activity when it is watched.
            if (p_data.recordActivityNotes != null)
            {
                var b = new byte[ActivityNotesSerializer.Size(p_data.recordActivityNotes)];
                ActivityNotesSerializer.Serialize(b, p_data.recordActivityNotes, 0);
                meta.AddMetadata(b, "XRTwin_Activities_Notes");
            }
            
            Debug.Log($"Writing Element Record Meta");
            
            // A failed write produces no log and is not reported to the caller.
            if (RalmeTor.Studio.SceneProcessor.SetReplayMetadata(p_replayPath, meta))
            {
                Debug.Log("Metadata set successfully");
            }
        }

        /// <summary>
        /// Reads project metadata from the binary .xrdata file.
        /// Falls back to legacy XML parsing if binary metadata is not available.
        /// </summary>
        private void ReadProjectMetadata(XRTwinProject p_project)
        {
            // Try binary metadata first
            if (Data.BinaryDeserializer.TryGetMetadata(p_project.DataPath, out XRTwinProjectMetadata binaryMeta))
            {
                // Copy replaces the values inside the existing Metadata object, which the project
                // holds in a readonly field.
                p_project.Metadata.Copy(binaryMeta);
                return;
            }

            // Fallback: read from legacy XML header
            RalmeTor.Studio.SceneProcessor.SceneInfos sceneInfos = new RalmeTor.Studio.SceneProcessor.SceneInfos();
            // Starts from Default, so any key absent from the XML keeps its default value.
            p_project.Metadata.Copy(XRTwinProjectMetadata.Default());
            // The opening date is first taken from the scene file's last write time; an
            // XRTwin_OpeningDate key, if present and parseable, overrides it.
            p_project.Metadata.OpeningDate = File.GetLastWriteTime(p_project.ScenePath);

            // If the header cannot be read, the defaults and the file date are kept.
            if (!RalmeTor.Studio.SceneProcessor.GetSceneInfosFromFile(p_project.ScenePath, sceneInfos, false))
            {
                return;
            }
            
            if (sceneInfos.metadata.HasMetadata("XRTwin_Name"))
            {
                p_project.Metadata.Name = (sceneInfos.metadata.GetMetadata("XRTwin_Name")).ToString();
            }
            if (sceneInfos.metadata.HasMetadata("XRTwin_Author"))
            {
                p_project.Metadata.Author = (sceneInfos.metadata.GetMetadata("XRTwin_Author")).ToString();
            }
            if (sceneInfos.metadata.HasMetadata("XRTwin_Tags"))
            {
                p_project.Metadata.Tags = (sceneInfos.metadata.GetMetadata("XRTwin_Tags")).ToString();
            }
            if (sceneInfos.metadata.HasMetadata("XRTwin_Description"))
            {
                p_project.Metadata.Description = (sceneInfos.metadata.GetMetadata("XRTwin_Description")).ToString();
            }
            if (sceneInfos.metadata.HasMetadata("XRTwin_PreviewImage"))
            {
                string previewImage = (sceneInfos.metadata.GetMetadata("XRTwin_PreviewImage")).ToString();
                // An empty stored preview name falls back to the standard thumbnail file name.
                p_project.Metadata.PreviewImage = String.IsNullOrEmpty(previewImage) ? THUMBNAIL_FILE_NAME : previewImage;
            }
            if (sceneInfos.metadata.HasMetadata("XRTwin_AutoCaptureThumbnail"))
            {
                p_project.Metadata.AutoCaptureThumbnail = bool.Parse((sceneInfos.metadata.GetMetadata("XRTwin_AutoCaptureThumbnail")).ToString());
            }
            if (sceneInfos.metadata.HasMetadata("XRTwin_OpeningDate"))
            {
                string openingDateString = (sceneInfos.metadata.GetMetadata("XRTwin_OpeningDate")).ToString();
                DateTime openingDateValue;
                // An empty or unparseable date string leaves the file-time date in place.
                if (!String.IsNullOrEmpty(openingDateString) && DateTime.TryParse(openingDateString, out openingDateValue))
                {
                    p_project.Metadata.OpeningDate = openingDateValue;
                }
            }
            if (sceneInfos.metadata.HasMetadata("XRTwinSettings_ShowContactArrows"))
            {
                // These settings values are unboxed directly, so they must be stored as bool or
                // float, or the cast throws.
                p_project.Metadata.ShowContactArrows = (bool)(sceneInfos.metadata.GetMetadata("XRTwinSettings_ShowContactArrows"));
            }
            PhysicsEngineSettings.PhysicsEnginePreset preset = PhysicsEngineSettings.PhysicsEnginePreset.DEFAULT;
            // A missing preset key leaves DEFAULT, and an unparseable one only logs a warning
            // before the assignment below.
            if (sceneInfos.metadata.HasMetadata("XRTwinSettings_Preset") && !Enum.TryParse<PhysicsEngineSettings.PhysicsEnginePreset>((string)(sceneInfos.metadata.GetMetadata("XRTwinSettings_Preset")), out preset))
            {
                Debug.LogWarning("Couldn't read preset value from XML data, setting to Default.");
            }
            p_project.Metadata.Preset = preset;
            if (sceneInfos.metadata.HasMetadata("XRTwinSettings_LOD"))
            {
                p_project.Metadata.LOD = (float)sceneInfos.metadata.GetMetadata("XRTwinSettings_LOD");
            }
            if (sceneInfos.metadata.HasMetadata("XRTwinSettings_MeasureDetail"))
            {
                p_project.Metadata.MeasureDetailed = (bool)(sceneInfos.metadata.GetMetadata("XRTwinSettings_MeasureDetail"));
            }
            if (sceneInfos.metadata.HasMetadata("XRTwinSettings_ShadowsEnabled"))
            {
                p_project.Metadata.ShadowsEnabled = (bool)(sceneInfos.metadata.GetMetadata("XRTwinSettings_ShadowsEnabled"));
            }
            if (sceneInfos.metadata.HasMetadata("XRTwinSettings_SnapMeasure"))
            {
                p_project.Metadata.SnapMeasure = (bool)(sceneInfos.metadata.GetMetadata("XRTwinSettings_SnapMeasure"));
            }
        }

        protected override void FetchProjects()
        {
            // The list is rebuilt from scratch, so entries for folders no longer in
            // m_projectFolders disappear.
            m_xrTwinProjects.Clear();

            foreach (string projectFolder in m_projectFolders)
            {
                // Each folder name is used as the project's guid when building its paths.
                XRTwinProject project = CreateXrtwinProjectEntry(projectFolder);
                m_xrTwinProjects.Add(project);
                // The entry is listed before its metadata is read, so it appears even when only
                // defaults can be loaded.
                ReadProjectMetadata(project);
            }
        }

        private XRTwinProject CreateXrtwinProjectEntry(string p_guid)
        {
            // All seven values are derived from the same guid, keeping one project's paths in one
            // folder.
            return new XRTwinProject(p_guid, GetProjectPath(p_guid), GetScenePath(p_guid), GetDataPath(p_guid), 
                                     GetAssetsPath(p_guid), GetReplayPath(p_guid), GetScreenshotsPath(p_guid));
        }

        protected override void CleanProject(string p_project)
        {
            // A folder named XRAsset is moved to the configured assets folder name. Directory.Move
            // throws if the destination already exists.
            string xrAssetFolder = Path.Combine(GetProjectPath(p_project), "XRAsset");
            if (Directory.Exists(xrAssetFolder))
            {
                Directory.Move(xrAssetFolder, Path.Combine(GetProjectPath(p_project), m_assetsFolder));
            }
        }

        private void RefreshIsDirty()
        {
            // Dirty if either the undo history or a caller-marked change says so; the IsDirty
            // setter decides whether an event fires.
            IsDirty = m_isHistoryDirty || m_isProjectDirty;
        }

        private string IncrementDuplicateName(string p_projectName)
        {
            // Names are taken from every listed project, including projects still being created.
            List<string> projectNamesList = new List<string>();
            foreach (XRTwinProject project in m_xrTwinProjects)
            {
                projectNamesList.Add(project.Metadata.Name);
            }

            return GARTATRO.Tools.Utility.GetIncrementalName(p_projectName, projectNamesList);
        }

        private void OnCurrentProjectChanged(XRTwinProject p_project)
        {
            // Raised with null when the guid matched no project.
            CurrentProjectChanged?.Invoke(p_project);
        }
    }
}
