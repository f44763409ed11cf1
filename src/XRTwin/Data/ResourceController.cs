/*
 * Drives resource import and CAD export for DESIGN mode. InitializeLoaders builds the loaders,
 * registers them with a MultiLoader and with the data-model managers, and wires their lifecycle
 * events to one shared progress dialog. An import starts from the import command's file browser or
 * from a single file dropped while in DESIGN mode, and both paths reset the batch counters in
 * LaunchLoad before handing the paths to the MultiLoader. Each loader success advances
 * m_filesLoaded until it matches m_filesCount, and failures are queued in m_importErrors. When the
 * progress dialog closes, OnEndImport shows the queued warnings one after another, and exports
 * reuse the same progress and failure handlers.
 */
using GARTATRO.RuntimeEditor;
using GARTATRO.Tasks;
using GARTATRO.Tools;
using GARTATRO.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using UnityEngine;
using RalmeTor.Studio;

namespace XRTwin.Data
{
    /// <summary>
    /// Controls the loading and importing of resources into the project.
    /// </summary>
    public class ResourceController : MonoBehaviour, ICommandHandler
    {
        #region Editable attributes

        /// <summary>
        /// Supplies the data model, window manager, mode machine and command registry; Start
        /// dereferences it, so it has to be assigned in the Inspector.
        /// </summary>
        [Header("XR Twin settings")]
        [SerializeField]
        private XRApplication m_application = null;

        /// <summary>
        /// The project manager.
        /// </summary>
        [SerializeField]
        private XRTwinProjectManager m_project;

        /// <summary>
        /// The video reader prefab.
        /// </summary>
        [SerializeField]
        private GameObject m_videoReaderPrefab;

        /// <summary>
        /// The image reader prefab.
        /// </summary>
        [SerializeField]
        private GameObject m_imageReaderPrefab;

        /// <summary>
        /// The scene object controller.
        /// </summary>
        [SerializeField]
        private SceneObjectController m_sceneController;

        /// <summary>
        /// The standard model shader.
        /// </summary>
        [SerializeField]
        private Shader m_standardShader = null;

        /// <summary>
        /// The transparent model shader.
        /// </summary>
        [SerializeField]
        private Shader m_transparentShader = null;

        #endregion

        #region Private data

        /// <summary>
        /// IMPORT_CMD and CAD_EXPORT_CMD are exposed through Commands and dispatched in Execute,
        /// CAD_CMD is only passed to ModelImporterController, and PROGRESS_CMD names the window
        /// type created for the progress dialog.
        /// </summary>
        private const string IMPORT_CMD = "importfile";
        private const string CAD_CMD = "loadcad";
        private const string CAD_EXPORT_CMD = "exportcad";
        private const string PROGRESS_CMD = "progress";

        /// <summary>
        /// Read by Validate; it becomes true when DESIGN mode is entered and false again when it is
        /// exited.
        /// </summary>
        private bool m_enableCommands = false;

        /// <summary>
        /// Created in InitializeLoaders and null before that, which is why OnDestroy and
        /// UnsubscribeEvent test for null before using them.
        /// </summary>
        private AudioLoader m_audioLoader = null;
        private VideoLoader m_videoLoader = null;
        private ImageLoader m_imageLoader = null;
        private PointCloudLoader m_pointCloudLoader = null;
        private ModelImporterController m_importerController = null;
        private MultiLoader m_multiLoader = null;
        private CadExporter m_cadExporter = null;

        private string m_folderName = null;

        private string m_audioPath = null;

        /// <summary>
        /// Content component of m_dialog; it receives progress and message updates from every
        /// loader and from the CAD exporter.
        /// </summary>
        private ProgressDialog m_progressDialog;

        private List<string> m_fileNotImported;

        private readonly List<string> m_files = new List<string>();

        /// <summary>
        /// Used as the header of the parenting warnings opened by OnEndImport and
        /// OnWarningDialogClosed.
        /// </summary>
        private string HeaderTitle { get; set; }

        private bool m_done;

        /// <summary>
        /// Window hosting the progress dialog; the first OnImportStarted creates it, and later
        /// starts find it non-null and reuse it.
        /// </summary>
        private Dialog m_dialog;

        /// <summary>
        /// m_filesCount is the number of paths in the current batch and m_filesLoaded the number of
        /// loader successes; OnImportSucceed closes the dialog when the two are equal.
        /// </summary>
        private int m_filesCount;
        private int m_filesLoaded;
        /// <summary>
        /// Warnings gathered during a batch; OnEndImport shows the first entry of each list and
        /// OnWarningDialogClosed shows the rest.
        /// </summary>
        private List<ResultHolder> m_parentingresultsHolder;
        private List<ResourceError> m_importErrors;
        private WarningManager m_warningManager;

        #endregion

        #region ICommandHandler

        /// <summary>
        /// Builds a new array on every read, so a caller cannot change the command list.
        /// </summary>
        public string[] Commands
        {
            get { return new string[]
            {
                IMPORT_CMD,
                CAD_EXPORT_CMD
            }; }
        }

        #endregion

        #region Unity events

        /// <summary>
        /// Hands the reader prefabs to the image and video managers, then installs the native
        /// drag-and-drop hook and routes dropped files to OnFiles.
        /// </summary>
        private void Start()
        {
            m_application.DataModel.Managers.Images.ImageReaderPrefab = m_imageReaderPrefab;
            m_application.DataModel.Managers.Videos.VideoReaderPrefab = m_videoReaderPrefab;
            UnityDragAndDropHook.InstallHook();
            UnityDragAndDropHook.OnDroppedFiles += OnFiles;
        }

        /// <summary>
        /// Drag-and-drop entry point; p_position is only used in the log line.
        /// </summary>
        private void OnFiles(List<String> p_files
        , POINT p_position)
        {
            // Drops outside DESIGN mode, and drops that do not hold exactly one file, are ignored,
            // so a batch of several files can only come from the file browser.
            if (m_application.CurrentMode != XRApplicationMode.DESIGN || p_files.Count != 1)
            {
                return;
            }
            Debug.Log(
                $"Dropped {p_files.Count} files at: {p_position}\n\t" +
                p_files.Aggregate((a, b) => a + "\n\t" + b));
            LaunchLoad(p_files.ToArray());
        }

        /// <summary>
        /// Only the drop callback is removed here; the hook stays installed until OnDestroy.
        /// </summary>
        private void OnDisable()
        {
            UnityDragAndDropHook.OnDroppedFiles -= OnFiles;
        }

        private void OnDestroy()
        {
            // The exporter exists only once InitializeLoaders has run, hence the null check before
            // Dispose.
            if (m_cadExporter != null)
            {
                m_cadExporter.Dispose();
            }

            UnityDragAndDropHook.UninstallHook();
        }

        #endregion

        #region Private methods

        #region Public methods

        /// <summary>
        /// Initializes the loaders and finally Subscribe the command and registers the command handler.
        /// </summary>
        public void InitializeLoaders()
        {
            // Initialize all loaders

            m_multiLoader = new MultiLoader(m_application, m_project);

            // Each loader is kept in its own field as well as in the MultiLoader, because
            // SubscribeEvent also registers them one by one with the matching data-model managers.
            m_audioLoader = new AudioLoader();
            m_multiLoader.RegisterLoader(m_audioLoader);

            m_videoLoader = new VideoLoader();
            m_multiLoader.RegisterLoader(m_videoLoader);

            m_imageLoader = new ImageLoader();
            m_multiLoader.RegisterLoader(m_imageLoader);

            // The point cloud loader is constructed with the application's data path.
            m_pointCloudLoader = new PointCloudLoader(m_application.GetAppDataPath());
            m_multiLoader.RegisterLoader(m_pointCloudLoader);

            // The model importer receives CAD_CMD and both shaders.
            m_importerController = new ModelImporterController(m_application, m_sceneController, CAD_CMD, m_standardShader, m_transparentShader);
            m_multiLoader.RegisterLoader(m_importerController);

            m_cadExporter = new CadExporter();

            // Registering makes Commands, Validate and Execute reachable from the application's
            // menus.
            m_application.RegisterHandler(this);
            m_warningManager = new WarningManager(m_application);
            // LaunchLoad and Export call Clear on these lists, so they must exist before the first
            // import or export.
            m_parentingresultsHolder = new List<ResultHolder>();
            m_importErrors = new List<ResourceError>();
            // Commands stay disabled until the DESIGN mode Entered event fires.
            m_enableCommands = false;

            // Has to run last: it iterates m_multiLoader.Loaders and subscribes to m_cadExporter,
            // and both are created above.
            SubscribeEvent();
        }

        /// <summary>
        /// Menu items are enabled only while DESIGN mode is active.
        /// </summary>
        public bool Validate(MenuItemValidationArgs p_args)
        {
            return m_enableCommands;
        }

        /// <summary>
        /// The import opens the file browser; the export exports each selected entity.
        /// </summary>
        public async void Execute(string p_cmd)
        {
            // A command name that matches neither case does nothing.
            switch (p_cmd)
            {
                case IMPORT_CMD:
                    BrowseFile();
                    break;
                case CAD_EXPORT_CMD:
                    // Each selected entity is exported separately through Export, which is the
                    // same path the managers' EntityExport events use.
                    foreach (SceneEntity l_entity in m_application.DataModel.Selection.Entities)
                    {
                        Export(l_entity);
                    }
                    break;
            }
        }

        #endregion

        #region Subscribe event

        private void SubscribeEvent()
        {
            // Entering and leaving DESIGN mode toggles whether Validate enables the commands.
            m_application.ApplicationModeMachine[XRApplicationMode.DESIGN].Entered += OnDesignEntered;
            m_application.ApplicationModeMachine[XRApplicationMode.DESIGN].Exited += OnDesignExited;

            // Update after loading

            m_application.DataModel.Managers.Audios.EntitiesCreated += OnRefreshCreatedEntities;
            m_application.DataModel.Managers.Videos.EntitiesCreated += OnRefreshCreatedEntities;
            m_application.DataModel.Managers.Images.EntitiesCreated += OnRefreshCreatedEntities;

            // Register each loader to the corresponding manager. They will be responsible to trigger the callbacks corresponding to its resource loaded. 

            m_application.DataModel.Managers.Audios.RegisterLoader(m_audioLoader);
            m_application.DataModel.Managers.Videos.RegisterLoader(m_videoLoader);
            m_application.DataModel.Managers.Images.RegisterLoader(m_imageLoader);
            // The point cloud loader is registered with its manager only when it has been created.
            if (m_pointCloudLoader != null)
            {
                m_application.DataModel.Managers.PointClouds.RegisterLoader(m_pointCloudLoader);
            }

            // Associate each multiLoader registered loader to their association callbacks (Import start, update, succeed and failed)
            foreach (IResourceLoader loader in m_multiLoader.Loaders)
            {
                // All loaders report into the same handlers, so progress, messages, success and
                // failure from any resource type drive the one progress dialog and the shared
                // counters.
                loader.ImportStarted += OnImportStarted;
                loader.ProgressUpdated += OnProgressUpdated;
                loader.MessageUpdated += OnMessageUpdated;
                loader.ImportEnded += OnImportSucceed;
                loader.ImportFailed += OnImportFailed;
            }

            // Export requests raised by the node, model and rigid body managers go through the
            // same Export method as the menu command.
            m_application.DataModel.Managers.Nodes.EntityExport += Export;
            m_application.DataModel.Managers.Models.EntityExport += Export;
            m_application.DataModel.Managers.RigidBodies.EntityExport += Export;

            // The CAD exporter reuses the import start, progress and failure handlers; on success
            // it goes to OnExportSucceed, which closes the dialog without counting files.
            m_cadExporter.ExportStarted += OnImportStarted;
            m_cadExporter.ProgressUpdated += OnProgressUpdated;
            m_cadExporter.ExportSucceed += OnExportSucceed;
            m_cadExporter.ExportFailed += OnImportFailed;
        }

        #endregion

        /// <summary>
        /// Reverses SubscribeEvent and ends by removing the command handler; the loader block is
        /// skipped when m_multiLoader was never created.
        /// </summary>
        public void UnsubscribeEvent()
        {
            m_application.ApplicationModeMachine[XRApplicationMode.DESIGN].Entered -= OnDesignEntered;
            m_application.ApplicationModeMachine[XRApplicationMode.DESIGN].Exited -= OnDesignExited;

            // Update after loading

            m_application.DataModel.Managers.Audios.EntitiesCreated -= OnRefreshCreatedEntities;
            m_application.DataModel.Managers.Videos.EntitiesCreated -= OnRefreshCreatedEntities;
            m_application.DataModel.Managers.Images.EntitiesCreated -= OnRefreshCreatedEntities;

            if (m_multiLoader != null)
            {
                // Unregister each loader to the corresponding manager. They will be responsible to trigger the callbacks corresponding to its resource loaded. 

                m_application.DataModel.Managers.Audios.UnregisterLoader(m_audioLoader);
                m_application.DataModel.Managers.Videos.UnregisterLoader(m_videoLoader);
                m_application.DataModel.Managers.Images.UnregisterLoader(m_imageLoader);

                if (m_pointCloudLoader != null)
                {
                    m_application.DataModel.Managers.PointClouds.UnregisterLoader(m_pointCloudLoader);
                }

                foreach (IResourceLoader loader in m_multiLoader.Loaders)
                {
                    loader.ImportStarted -= OnImportStarted;
                    loader.ProgressUpdated -= OnProgressUpdated;
                    loader.MessageUpdated -= OnMessageUpdated;
                    loader.ImportEnded -= OnImportSucceed;
                    loader.ImportFailed -= OnImportFailed;
                }
                // The MultiLoader is cleared only after the loop, so every loader it lists is
                // unhooked before the list is emptied.
                m_multiLoader.Clear();
            }

            m_application.DataModel.Managers.Nodes.EntityExport -= Export;
            m_application.DataModel.Managers.Models.EntityExport -= Export;
            m_application.DataModel.Managers.RigidBodies.EntityExport -= Export;

            m_cadExporter.ExportStarted -= OnImportStarted;
            m_cadExporter.ProgressUpdated -= OnProgressUpdated;
            m_cadExporter.ExportSucceed -= OnExportSucceed;
            m_cadExporter.ExportFailed -= OnImportFailed;

            m_application.UnregisterHandler(this);
        }
        private void OnDesignEntered()
        {
            m_enableCommands = true;
        }

        private void OnDesignExited()
        {
            m_enableCommands = false;
        }

        /// <summary>
        /// On entities created, check the internal kinematic couplings,
        /// and check if keypoints and interest points are correctly parent for scenario's creation
        /// </summary>
        private void OnRefreshCreatedEntities(EntityCreationEvent p_event)
        {
            // The event payload is not read; any audio, video or image creation triggers all three
            // global checks.
            KinematicsManager.CheckInternalPDCouplings();
            ScenarioManager.CheckKeypointParents();
            ScenarioManager.CheckInterestPoints();
        }

        /// <summary>
        /// For each filter entry, keeps only the text after its last pipe, which is the pattern
        /// list, and appends the results without a separator. Example: 'Video
        /// (*.m4v;*.mov;*.mp4;*.webm )|*.m4v;*.mov;*.mp4;*.webm' has one pipe, so one removal
        /// leaves '*.m4v;*.mov;*.mp4;*.webm'.
        /// </summary>
        private string GetExtension(IResourceLoader p_resourceLoader)
        {
            string l_ext = string.Empty;
            foreach (string l_filter in p_resourceLoader.Filter)
            {
                // Get the substring representing the format associated to the extension

                string l_filterInstance = string.Empty;
                l_filterInstance += l_filter;
                // The pipe count sets how many times the prefix up to and including the first pipe
                // is removed.
                int l_splitCount = l_filterInstance.Count((char p_f) => p_f == '|');

                // Check if multiple extension are available (since samples are handled for the moment, no need to add extensions corresponding to samples)

                for (int i = 0; i < l_splitCount; i++)
                {
                    // Filter the extension     
                    int l_offset = l_filterInstance.IndexOf('|') + 1;
                    l_filterInstance = l_filterInstance.Remove(0, l_offset);
                }
                l_ext += l_filterInstance;
            }
            return l_ext;
        }

        /// <summary>
        /// Joins each loader's FileType with ', ' and adds the separator only once the buffer holds
        /// something, so loaders typed 'A' and 'B' give 'A, B'.
        /// </summary>
        private string GetFilesTypes(MultiLoader p_multiLoader)
        {
            string l_listOfFiles = string.Empty;
            foreach (IResourceLoader loader in p_multiLoader.Loaders)
            {
                string l_sep = l_listOfFiles == string.Empty ? string.Empty : ", ";
                l_listOfFiles += l_sep + loader.FileType;
            }
            return l_listOfFiles;
        }
        private void BrowseFile()
        {
            // Starts a Windows Forms filter with a combined 'All Files' label; the trailing '|'
            // separates that label from the pattern list that follows.
            string l_filtersBuffer = $"All Files ({GetFilesTypes(m_multiLoader)}) |";
            foreach (IResourceLoader resourceLoader in m_multiLoader.Loaders)
            {
                l_filtersBuffer += GetExtension(resourceLoader);
                // The ';' after each loader's patterns keeps the lists of consecutive loaders
                // apart within the combined entry.
                l_filtersBuffer += ";";
            }
            // Closes the combined entry, so each loader's own label|pattern pairs appended next
            // begin new entries.
            l_filtersBuffer += "|";

            // Add to the loader each corresponding format. To do so, each format must be separated by a pipe. This implies that if formats are added or removed from one loader, the correct pipe amount must be defined
            foreach (IResourceLoader resourceLoader in m_multiLoader.Loaders)
            {
                resourceLoader.Filter.ForEach((string p_string) =>
                {
                    l_filtersBuffer += p_string;
                    l_filtersBuffer += "|";
                });
            }

            // Removes the pipe left after the last pair, since Windows Forms requires labels and
            // patterns to pair up. With only the video loader the result is 'All Files (Video)
            // |*.m4v;*.mov;*.mp4;*.webm;|Video (*.m4v;*.mov;*.mp4;*.webm
            // )|*.m4v;*.mov;*.mp4;*.webm'.
            l_filtersBuffer = l_filtersBuffer.TrimEnd("|".ToCharArray());
            // Multiple selection is the only way a batch with m_filesCount above one is started.
            OpenFileDialog l_form = new OpenFileDialog
            {
                AutoUpgradeEnabled = false,
                RestoreDirectory = true,
                CheckFileExists = false,
                Multiselect = true,
                Title = "Load Resource",
                Filter = l_filtersBuffer
            };

            if (l_form.ShowDialog() == DialogResult.OK)
            {
                // Compares the free space on the project's drive with the sum of GetDirectorySize
                // over the selected paths; the load starts directly only when the free space is
                // larger.
                if (Utility.GetDiskFreeSpace(m_project.GetProjectPath(m_project.CurrentProjectID)) > l_form.FileNames.Sum((p_file) => Utility.GetDirectorySize(p_file)))
                {
                    LaunchLoad(l_form.FileNames);
                }
                else
                {
                    // Otherwise the user decides: Continue loads the same files anyway and Cancel
                    // just closes the warning.
                    Dialog l_warningDialog = m_application.WindowManager.CreateDialogWindow("warning");
                    l_warningDialog.HeaderText = $"Low Disk Space";
                    l_warningDialog.OkAction = (_, _) =>
                    {
                        LaunchLoad(l_form.FileNames);
                    };

                    l_warningDialog.CancelAction = (p_sender, _) =>
                    {
                        p_sender.Close();
                    };

                    WarningDialog l_warningDialogComponent = l_warningDialog
                        .GetDialogContent<WarningDialog>()
                        .FirstOrDefault();

                    // If the dialog has no WarningDialog component, the warning is closed and
                    // nothing is loaded.
                    if (l_warningDialogComponent == null)
                    {
                        l_warningDialog.Close();
                        return;
                    }

                    l_warningDialogComponent.Init(m_application.IconLibrary.FetchDialog("warning").icon, "Continue", "Cancel",
                        $"Low Disk Space",
                        $"The disk space on your system is running low, and there might not be enough space to complete the file{(l_form.FileNames.Length > 1 ? "s" : "")} import process.");
                }
            }
        }

        /// <summary>
        /// Resets the batch state before loading, because OnImportStarted reads m_filesCount to
        /// pick the dialog title and OnImportSucceed compares m_filesLoaded against it; both must
        /// be set before m_multiLoader.Load raises any event.
        /// </summary>
        private void LaunchLoad(String[] p_filesName)
        {
            m_filesCount = p_filesName.Length;
            m_parentingresultsHolder.Clear();
            m_importErrors.Clear();
            m_application.DataModel.Selection.ClearSelection();
            m_filesLoaded = 0;
            m_multiLoader.Load(p_filesName);
        }

        /// <summary>
        /// Clears errors left by earlier operations before the exporter starts, so OnEndImport
        /// reports only failures queued afterwards.
        /// </summary>
        private void Export(SceneEntity p_entity)
        {
            m_importErrors.Clear();
            m_cadExporter.Export(p_entity);
        }

        /// <summary>
        /// This overload is subscribed to the CAD exporter's ExportStarted; both overloads pass
        /// header, title and cancel action to the shared implementation.
        /// </summary>
        private void OnImportStarted(CadExporter p_exporter)
        {
            Debug.Log($"[{GetType().Name}] Import from CadExporter started");
            OnImportStarted(p_exporter.Header, p_exporter.Title, p_exporter.CancelAction);
        }

        private void OnImportStarted(IResourceLoader p_loader)
        {
            Debug.Log($"[{GetType().Name}] Import from {p_loader.GetType().Name} started");
            OnImportStarted(p_loader.Header, p_loader.Title, p_loader.CancelAction);
        }

        /// <summary>
        /// Import started callback, notify the UI to show the ProgressDialog and bind progress with progression bar.
        /// </summary>
        private void OnImportStarted(string p_header, string p_title, Action p_cancelAction)
        {
            // Create the ProgressDialog

            if (m_dialog == null)
            {
                // With two or more files, a generic header and title replace the loader's own,
                // since the one dialog covers the whole batch.
                if (m_filesCount >= 2)
                {
                    p_header = "Import";
                    p_title = "Importing Files ";
                }

                m_dialog = m_application.WindowManager.CreateDialogWindow(PROGRESS_CMD);
                m_dialog.HeaderText = p_header;
                // Cancelling the dialog runs the cancel action of the loader or exporter that
                // created it.
                m_dialog.CancelAction = (p_dialog, p_cancelArgs) =>
                {
                    p_cancelAction?.Invoke();
                };

                m_progressDialog = m_dialog
                        .GetDialogContent<ProgressDialog>()
                            .FirstOrDefault();

                // Initialize the progress dialog with pre-set variables. Progress reset is called at each file progression in order to get a progress bar value corresponding between 0 and 1 for each file

                m_progressDialog.Init(p_title, "Please Wait ...", m_filesCount, 1, 1, null);
                // When the dialog closes, OnEndImport is started as a coroutine to show the queued
                // warnings.
                m_progressDialog.Closed += (p_dialog) => StartCoroutine(OnEndImport());
            }
            // If it is an irreversible operation, dialog can be close and a callback is executed
            else
            {
                // If the dialog already exists, this operation's cancel action is attached to its
                // Rejected event instead of opening a second window.
                m_progressDialog.Rejected += (p_dialog) => p_cancelAction?.Invoke();
            }
        }

        /// <summary>
        /// A successful export closes the progress dialog directly, without the file counting used
        /// for imports.
        /// </summary>
        private void OnExportSucceed()
        {
            Debug.Log($"[{GetType().Name}] Export succeeded");
            m_progressDialog.CloseDialog();
        }
        private void OnImportSucceed(IResourceLoader p_loader)
        {
            Debug.Log($"[{GetType().Name}] Import from {p_loader.GetType().Name} succeeded ");
            // Example: with three files, the first success makes m_filesLoaded 1, resets the bar
            // and sets the message to '2'; the third success makes it 3, closes the dialog and
            // marks the project dirty.
            m_filesLoaded++;
            if (m_filesLoaded == m_filesCount)
            {
                m_progressDialog.CloseDialog();
                m_project.IsProjectDirty = true;
            }
            else
            {
                m_progressDialog.ProgressBarManager.Reset();
                // The message is the 1-based number of the next file in the batch.
                OnMessageUpdated((m_filesLoaded + 1).ToString());
            }
        }

        /// <summary>
        /// One failure closes the progress dialog at once; the error is kept so that OnEndImport
        /// can show it.
        /// </summary>
        private void OnImportFailed(ResourceError p_resourceError)
        {
            Debug.LogError($"[{GetType().Name}] Import failed : " + p_resourceError.message);

            m_importErrors.Add(p_resourceError);

            m_progressDialog.CloseDialog();
        }

        /// <summary>
        /// Waits until the end of the frame, then resets the batch count and opens a warning for
        /// the first parenting result and for the first import error; OnWarningDialogClosed opens
        /// the rest.
        /// </summary>
        private IEnumerator OnEndImport()
        {
            yield return new WaitForEndOfFrame();
            m_filesCount = 0;

            if (m_parentingresultsHolder.Count > 0)
            {
                m_warningManager.OpenWarningDialog(m_application.IconLibrary.FetchDialog("warning").icon, HeaderTitle, m_parentingresultsHolder[0].Error, m_parentingresultsHolder[0].Tips);
                m_warningManager.WarningDialogClosed += OnWarningDialogClosed;
            }

            if (m_importErrors.Count > 0)
            {
                m_warningManager.OpenWarningDialog(m_application.IconLibrary.FetchDialog("warning").icon, m_importErrors[0].title, m_importErrors[0].message, m_importErrors[0].contents);
                m_warningManager.WarningDialogClosed += OnWarningDialogClosed;
            }
        }

        private void OnWarningDialogClosed()
        {
            // Entries after the first are opened when there is more than one of them.
            if (m_parentingresultsHolder.Count > 1)
            {
                for (int i = 1; i < m_parentingresultsHolder.Count; i++)
                {
                    m_warningManager.OpenWarningDialog(m_application.IconLibrary.FetchDialog("warning").icon, HeaderTitle, m_parentingresultsHolder[i].Error, m_parentingresultsHolder[i].Tips);
                    m_warningManager.WarningDialogClosed += OnWarningDialogClosed;
                }
                // The list is cleared after the loop, so entries past the first open only once;
                // OnEndImport already showed the first.
                m_parentingresultsHolder.Clear();
            }

            if (m_importErrors.Count > 1)
            {
                for (int i = 1; i < m_importErrors.Count; i++)
                {
                    m_warningManager.OpenWarningDialog(m_application.IconLibrary.FetchDialog("warning").icon, HeaderTitle, m_importErrors[i].title, m_importErrors[i].message);
                    m_warningManager.WarningDialogClosed += OnWarningDialogClosed;
                }
                // Cleared for the same reason, so the remaining import errors are shown only once.
                m_importErrors.Clear();
            }
        }

        /// <summary>
        /// Callback at each progression value set the value to the ProgressBar
        /// </summary>
        private void OnProgressUpdated(float p_value)
        {
            // Progress can arrive when no dialog exists; in that case it is only logged as a
            // warning.
            if (m_progressDialog != null)
            {
                m_progressDialog.ProgressBarManager.SetProgress(p_value);
            }
            else
            {
                Debug.LogWarning($"[{GetType().Name}] Received update progress but progress dialog is closed.");
            }
        }
        /// <summary>
        /// Update the message component following with the name of the file currently loads
        /// </summary>
        private void OnMessageUpdated(string p_message)
        {
            // Relies on OnImportStarted having created m_progressDialog before any message
            // arrives.
            m_progressDialog.ProgressBarManager.SetMessage(p_message);
        }

        #endregion
    }
}
