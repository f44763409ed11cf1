#if UNITY_EDITOR
using UnityEditor;
#endif
using System.IO;
using System.Linq;
using System;
using System.IO.Compression;
using System.Collections.Generic;
using UnityEngine;

using GARTATRO.XRSuite.UI;
using GARTATRO.Tools;
using GARTATRO.RuntimeEditor;
using TMPro;

using UnityEngine.UI;
using GARTATRO.XRSuite.Launcher;
using UnityEngine.Events;
using System.Windows.Forms;
using System.Security.Cryptography;


using System.Diagnostics;
using System.Runtime.Serialization.Json;

using Version = System.Version;
using XRTwin.AppLogic.Scene;

namespace XRTwin
{
    public class XRLauncherController : TabViewPage, ICommandHandler
    {
        private const string OPENPROJECT_CMD = "openproject";
        private const string CLOSEAPPLICATION_CMD = "closeapplication";
        private const string EDITTHUMBNAILBROWSER_CMD = "editthumbnail";

        private const string IMPORTPROJECT_CMD = "import";
        private const string EXPORTPROJECT_CMD = "export";
        private const string ARCHIVEPROJECT_CMD = "archive";
        private const string DUPLICATEPROJECT_CMD = "duplicate";
        private const string DELETEPROJECT_CMD = "delete";
        private const string PROGRESS_CMD = "progress";

        private const string EDITITEMINFO_CMD = "edititeminfo";
        private const string NEWPROJECT_CMD = "newproject";
        private const string DISPLAYREPLAY = "displayreplay";
        private const string REFRSHSELECTEDITEM_CMD = "refreshselecteditem";

        private const string SHOWONEXPLORER_CMD = "showonexplorer";

        [Header("XR Twin settings")]
        [SerializeField] private XRApplication m_application;
        [SerializeField] private XRTwinProjectManager m_projectManager;

        [Header("Projects")]
        [SerializeField] private GARTATRO.XRSuite.Launcher.LauncherGridController m_gridController;
        [SerializeField] private XRTwinLauncherItemInfo m_launcherItemInfo;
        [Header("No project placeholder")]
        [SerializeField] private GameObject m_noProjectButton;

        [Header("License")]
        [SerializeField] private Image m_licensePanel;
        [SerializeField] private TextMeshProUGUI m_licenseText;
        [SerializeField] private Image m_icon;
        [SerializeField] private Sprite m_warningBanner;

        private GARTATRO.XRSuite.UI.LauncherController m_launcher;
        private GARTATRO.RuntimeEditor.ProgressDialog m_progressDialog;
        private bool m_loadingEnded;
        private SceneSerializationController m_sceneSerializationController;
        private SimulationController m_simulationController;
        private string m_importedFileName;
        private bool m_isImportingOldScene;

        public string[] Commands
        {
            get
            {
                return new string[]
                {
                    OPENPROJECT_CMD,
                    EDITTHUMBNAILBROWSER_CMD,
                    IMPORTPROJECT_CMD,
                    EXPORTPROJECT_CMD,
                    ARCHIVEPROJECT_CMD,
                    DUPLICATEPROJECT_CMD,
                    DELETEPROJECT_CMD,
                    EDITITEMINFO_CMD,
                    NEWPROJECT_CMD,
                    DISPLAYREPLAY,
                    REFRSHSELECTEDITEM_CMD,
                    SHOWONEXPLORER_CMD
                };
            }
        }

        private void OnEnable()
        {
            OnProjectItemsUpdated();
            m_gridController.ClearSelection();
            m_launcher = GetComponentInParent<LauncherController>();
            m_launcherItemInfo.IsEditableChanged += OnIsEditableChanged;
        }
        private void OnDisable()
        {
            m_launcherItemInfo.IsEditableChanged -= OnIsEditableChanged;
        }

        private void Start()
        {
            m_application.RegisterHandler(this);

            m_loadingEnded = false;
            m_sceneSerializationController = FindObjectOfType<SceneSerializationController>();
            m_simulationController = FindObjectOfType<SimulationController>();
            m_sceneSerializationController.SceneSaved += OnSceneSaved;
            m_isImportingOldScene = false;

            m_gridController.SelectionChanged += OnLauncherItemClicked;

            InitLicenseStatus();
            m_projectManager.CurrentProjectChanged += OnCurrentProjectChanged;

            m_projectManager.ProjectTaskStarted += OnProjectTaskStarted;
            m_projectManager.ProjectTaskProgressed += UpdateProgressBar;
            m_projectManager.ProjectTaskEnded += OnProjectTaskEnded;
            m_projectManager.ProjectSaved += OnProjectSaved;

            m_application.License.StateChanged += OnLicenseChanged;

            UIControl.InitControls(GetComponentsInChildren<UIControl>(true), m_application.UIAppearance);

            bool buttonsAreEnabled = m_application.License.Status.state == LicenseManager.LicenseState.VALID;
            m_launcher.InitializeButtons(buttonsAreEnabled);
        }


        public override void ShowPage()
        {
            base.ShowPage();
            InitLicenseStatus();
        }
        private void OnDestroy()
        {
            m_application.UnregisterHandler(this);
            m_gridController.SelectionChanged -= OnLauncherItemClicked;
            m_projectManager.CurrentProjectChanged -= OnCurrentProjectChanged;

            m_projectManager.ProjectTaskStarted -= OnProjectTaskStarted;
            m_projectManager.ProjectTaskProgressed -= UpdateProgressBar;
            m_projectManager.ProjectTaskEnded -= OnProjectTaskEnded;
            m_projectManager.ProjectSaved -= OnProjectSaved;

            m_application.License.StateChanged -= OnLicenseChanged;

            m_launcherItemInfo.IsEditableChanged -= OnIsEditableChanged;
        }

        private void InitLicenseStatus()
        {
            LicenseManager.LicenseValidator validator = m_application.License;
            m_launcherItemInfo.Lock = !(validator.Status.state == LicenseManager.LicenseState.VALID);

            if (validator.Status.state == LicenseManager.LicenseState.VALID && (validator.Status.reason == LicenseManager.LicenseReason.NONE || validator.Status.reason == LicenseManager.LicenseReason.UNVERIFIED || validator.Status.reason == LicenseManager.LicenseReason.MISSING_TOKEN))
            {
                m_licensePanel.gameObject.SetActive(false);
                m_licensePanel.enabled = false;
                return;
            }
            else
            {
                m_licensePanel.gameObject.SetActive(true);
                m_licensePanel.enabled = true;
                m_icon.sprite = m_warningBanner;
            }

            if (validator.Status.state == LicenseManager.LicenseState.ERROR && validator.Status.reason == LicenseManager.LicenseReason.NONE)
            {
                m_licensePanel.color = m_application.ColorTheme.GetColor(Theme.licenseError);
                m_licenseText.text = "No license detected. Please assign a license";
            }
            else
            if (validator.Status.state == LicenseManager.LicenseState.ERROR && (validator.Status.reason == LicenseManager.LicenseReason.UNTRUSTED || validator.Status.reason == LicenseManager.LicenseReason.MISSING_MANDATORY || validator.Status.reason == LicenseManager.LicenseReason.START_INVALID || validator.Status.reason == LicenseManager.LicenseReason.EXPIRED))
            {
                m_licensePanel.color = m_application.ColorTheme.GetColor(Theme.licenseError);
                m_licenseText.text = "XR Twin license not valid. Please update your plan in License section.";
            }
            else
            if (validator.Status.state == LicenseManager.LicenseState.VALID && validator.Status.reason == LicenseManager.LicenseReason.REMAINING_DAYS)
            {
                m_licensePanel.color = m_application.ColorTheme.GetColor(Theme.licenseWarning);
                var validate = validator.RemainingDays > 1 ? " days" : " day";
                m_licenseText.text = $"Your XR Twin license expires in less than {validator.RemainingDays}{validate}. Please update your plan.";
            }
        }
        private void OnLicenseChanged(LicenseManager.LicenseStatus p_state)
        {
            InitLicenseStatus();
        }

        public bool Validate(MenuItemValidationArgs p_args)
        {
            return m_gridController.SelectedItemData != null;
        }

        public void Execute(string p_cmd)
        {
            if (m_application.License.Status.state != LicenseManager.LicenseState.VALID)
            {
                if (p_cmd != IMPORTPROJECT_CMD)
                {
                    return;
                }
            }
            switch (p_cmd)
            {
                case OPENPROJECT_CMD:
                    OpenSelectedLauncherItem();
                    break;

                case IMPORTPROJECT_CMD:
                    ImportProjectBrowser();
                    break;
                case EXPORTPROJECT_CMD:
                    ExportProjectBrowser();
                    break;
                case ARCHIVEPROJECT_CMD:
                    ArchiveProjectBrowser();
                    break;
                case DUPLICATEPROJECT_CMD:
                    DuplicateSelectedProject();
                    break;
                case EDITTHUMBNAILBROWSER_CMD:
                    ChangeThumbnailImageBrowser();
                    break;
                case DELETEPROJECT_CMD:
                    DeleteSelectedProject();
                    break;

                case EDITITEMINFO_CMD:
                    m_launcherItemInfo.SwitchEditable();
                    break;

                case NEWPROJECT_CMD:
                    CreateNewProject();
                    break;
                case DISPLAYREPLAY:
                    OpenReplayDialog();
                    break;
                case REFRSHSELECTEDITEM_CMD:
                    m_launcherItemInfo.RefreshView();
                    break;
                case CLOSEAPPLICATION_CMD:
                    break;
                case SHOWONEXPLORER_CMD:
                    ShowInExplorer();
                    break;
            }
        }

        private void ExportProjectBrowser()
        {
            using (FolderBrowserDialog l_browser = new FolderBrowserDialog())
            {
                var l_dlgResult = l_browser.ShowDialog();
                if (l_dlgResult == DialogResult.OK && !string.IsNullOrWhiteSpace(l_browser.SelectedPath))
                {
                    if (Utility.GetDiskFreeSpace(l_browser.SelectedPath) > m_projectManager.CurrentProject.ProjectSize)
                    {
                        string destinationFilePath = l_browser.SelectedPath + "\\" + m_gridController.SelectedItemData.Name + "." + m_projectManager.ArchiveExtension;
                        if (Directory.GetFiles(l_browser.SelectedPath).Contains(destinationFilePath))
                        {
                            var content = (WarningDialog)Data.WarningManager.CreateWarningDialog(m_application, m_application.IconLibrary.FetchDialog(IMPORTPROJECT_CMD).icon, "File already exists", "File already exists", "A file with the same name already exists in the destination folder. \nClick \"Continue\" to replace the existing file.", "Continue", "Cancel");
                            content.Accepted += ((DialogContent _) => m_projectManager.ExportProject(m_projectManager.CurrentProject, l_browser.SelectedPath, PathUtils.FilterFileName(m_gridController.SelectedItemData.Name)));
                        }
                        else
                        {
                            m_projectManager.ExportProject(m_projectManager.CurrentProject, l_browser.SelectedPath, PathUtils.FilterFileName(m_gridController.SelectedItemData.Name));
                        }
                    }
                    else
                    {
                        var content = (WarningDialog)Data.WarningManager.CreateWarningDialog(m_application, m_application.IconLibrary.FetchDialog(IMPORTPROJECT_CMD).icon, "Low Disk Space", "Low Disk Space", "The disk space on your system is running low, and there might not be enough space to complete the project export process.", "Continue", "Cancel");
                        content.Accepted += ((DialogContent _) => m_projectManager.ExportProject(m_projectManager.CurrentProject, l_browser.SelectedPath, PathUtils.FilterFileName(m_gridController.SelectedItemData.Name)));
                    }
                }
            }
        }
        private void ArchiveProjectBrowser()
        {
            using (FolderBrowserDialog l_browser = new FolderBrowserDialog())
            {
                var l_dlgResult = l_browser.ShowDialog();
                if (l_dlgResult == DialogResult.OK && !string.IsNullOrWhiteSpace(l_browser.SelectedPath))
                {
                    if (Utility.GetDiskFreeSpace(l_browser.SelectedPath) > m_projectManager.CurrentProject.ProjectSize)
                    {
                        m_projectManager.ArchiveProject(m_projectManager.CurrentProject, l_browser.SelectedPath, PathUtils.FilterFileName(m_gridController.SelectedItemData.Name));
                    }
                    else
                    {
                        var content = (WarningDialog)Data.WarningManager.CreateWarningDialog(m_application, m_application.IconLibrary.FetchDialog(IMPORTPROJECT_CMD).icon, "Low Disk Space", "Low Disk Space", "The disk space on your system is running low, and there might not be enough space to complete the project export process.", "Continue", "Cancel");
                        content.Accepted += ((DialogContent _) => m_projectManager.ArchiveProject(m_projectManager.CurrentProject, l_browser.SelectedPath, PathUtils.FilterFileName(m_gridController.SelectedItemData.Name)));
                    }
                }
            }
        }

        private void ImportProjectBrowser()
        {
            string l_filter = "XRTwin Project (*." + m_projectManager.ArchiveExtension + ";*.xrscene;*.xbf) | *." + m_projectManager.ArchiveExtension + ";*.xrscene;*.xbf;";
            l_filter = l_filter.TrimEnd("|".ToCharArray());
            var l_form = new OpenFileDialog
            {
                AutoUpgradeEnabled = false,
                RestoreDirectory = true,
                CheckFileExists = false,
                Multiselect = false,
                Title = "Import Project",
                Filter = l_filter
            };
            DialogResult l_dlgResult = l_form.ShowDialog();
            if (l_dlgResult == DialogResult.OK && DoAllFilesHaveRightExtension(l_form.FileNames))
            {
                long l_size = (long)(Utility.GetDirectorySize(l_form.FileName) * 2.5f);
                if (Utility.GetDiskFreeSpace(m_projectManager.RootDirectory) > l_size)
                {
                    string l_importGuid = GetGuidFromFileName(l_form.FileName);
                    if (m_projectManager.XRTwinProjects.Any(p_project => p_project.Guid == l_importGuid))
                    {
                        Dialog l_dialog = m_application.WindowManager.CreateDialogWindow("destructive-big");
                        l_dialog.HeaderText = "Import Project";
                        l_dialog.OkAction = delegate (Dialog _, DialogCancelArgs _)
                        {
                            ImportProject(l_form);
                        };
                        l_dialog.CancelAction = delegate (Dialog p_sender, DialogCancelArgs _)
                        {
                            p_sender.Close(null, true);
                        };
                        l_dialog.GetDialogContent<WarningDialog>().FirstOrDefault().Init(m_application.IconLibrary.FetchDialog(IMPORTPROJECT_CMD).icon, "Replace", "Cancel",
                            "Project Already in Workspace"
                            , "A project with the same ID already exists.\nThis will replace the existing project.\nDo you want to continue and replace it ?"
                        );
                    }
                    else
                    {
                        ImportProject(l_form);
                    }
                }
                else
                {
                    var content = (WarningDialog)Data.WarningManager.CreateWarningDialog(m_application, m_application.IconLibrary.FetchDialog(IMPORTPROJECT_CMD).icon, "Low Disk Space", "Low Disk Space", "The disk space on your system is running low, and there might not be enough space to complete the project import process.", "Continue", "Cancel");
                    content.Accepted += ((DialogContent _) => ImportProject(l_form));
                }
            }
        }
        private void DuplicateSelectedProject()
        {
            if (m_gridController.SelectedItemData == null)
            {
                return;
            }

            XRTwinProject l_projectToDuplicate = m_projectManager.CurrentProject;

            if (!Directory.Exists(l_projectToDuplicate.Path))
            {
                return;
            }

            if (Utility.GetDiskFreeSpace(m_projectManager.RootDirectory) < m_projectManager.CurrentProject.ProjectSize)
            {
                Data.WarningManager.CreateWarningDialog(m_application, m_application.IconLibrary.FetchDialog(IMPORTPROJECT_CMD).icon, "Insufficient Disk Space", "Insufficient Disk Space", "The disk space on your system is running low, and there will not be enough space to complete the project duplication process.", "Ok", null);
                return;
            }

            m_projectManager.DuplicateProject(l_projectToDuplicate);
        }

        private void DeleteSelectedProject()
        {
            if (m_gridController.SelectedItemData == null)
            {
                return;
            }

            XRTwinProject l_projectToDelete = m_projectManager.CurrentProject;

            if (Directory.Exists(l_projectToDelete.Path))
            {
                Dialog l_dialog = m_application.WindowManager.CreateDialogWindow("destructive-big");
                l_dialog.HeaderText = "Delete project";
                l_dialog.OkAction = delegate (Dialog _, DialogCancelArgs _)
                {
                    m_projectManager.DeleteProject(l_projectToDelete);

                    m_noProjectButton.SetActive(m_projectManager.Projects.Count == 0);

                    m_launcherItemInfo.SetItemData(null);
                };
                l_dialog.CancelAction = delegate (Dialog p_sender, DialogCancelArgs _)
                {
                    p_sender.Close(null, true);
                };

                WarningDialog l_warning = l_dialog.GetDialogContent<WarningDialog>().FirstOrDefault();

                if (!l_warning)
                {
                    l_dialog.Close(null, true);
                    return;
                }

                l_warning.Init(
                    m_application.IconLibrary.FetchDialog("error_delete").icon,
                    "Delete",
                    "Cancel",
                    "Are you sure you want to delete this project ?",
                    "This action is irreversible and you will no longer be able to use this item.");
            }
        }

        private string GetGuidFromFileName(string p_filename)
        {
            if (p_filename.Contains(m_projectManager.ArchiveExtension))
            {
                string target = m_projectManager.SceneExtension;

                using (var l_file = System.IO.Compression.ZipFile.OpenRead(p_filename))
                {
                    foreach (var item in l_file.Entries)
                    {
                        if (item.FullName.Contains(target))
                        {
                            return Path.GetFileNameWithoutExtension(item.FullName);
                        }
                    }
                }
            }
            return Path.GetFileNameWithoutExtension(p_filename);
        }

        private void ImportProject(OpenFileDialog l_form)
        {
            if (l_form.FileName.Contains(m_projectManager.ArchiveExtension))
            {
                m_projectManager.ImportProject(l_form.FileName);
            }
            else
            {
                ConfirmImportOldProject(l_form.FileName);
            }
        }
        private void ConfirmImportOldProject(string p_fileName)
        {
            var content = (WarningDialog)Data.WarningManager.CreateWarningDialog(m_application, m_application.IconLibrary.FetchDialog(IMPORTPROJECT_CMD).icon, "Upgrade", "Upgrade project to current version of XRTWIN", "The project was created with an older XRTwin version.\nConverting your project to a new version may take a few minutes.", "Continue", "Cancel");
            content.Accepted += ((DialogContent p_content) =>
            {
                var fileInfo = new FileInfo(p_fileName);
                m_isImportingOldScene = true;
                m_importedFileName = p_fileName;
                m_projectManager.CreateProject(Path.GetFileNameWithoutExtension(fileInfo.Name));

            });
        }
        private void OnSceneSaved()
        {
            if (m_isImportingOldScene)
            {
                m_sceneSerializationController.ImportLegacyScene(m_importedFileName);
                m_isImportingOldScene = false;
            }
        }
        private bool DoAllFilesHaveRightExtension(params string[] p_files)
        {
            return p_files.All(p_file =>
            {
                string l_ext = Path.GetExtension(p_file).ToLower();
                return l_ext.Contains(m_projectManager.ArchiveExtension.ToLower()) || l_ext.Contains(".xrscene") || l_ext.Contains(".xbf");
            });
        }

        private void OpenSelectedLauncherItem()
        {
            XRTwinProjectManager.ProjectVersionStatus l_status = m_projectManager.CheckProjectCompatibility(m_projectManager.CurrentProject, out Version projectExpectedVersion);

            switch (l_status)
            {
                case XRTwinProjectManager.ProjectVersionStatus.PRIOR:
                    {
                        string l_message = $"You are opening a project created with an older version ({m_projectManager.CurrentProject.Version?.ToString() ?? "Unknown"})." +
                                           $"\nDo you want to upgrade the project to the newer version ({projectExpectedVersion}) ?\n" +
                                           "\nThis action is irreversible, the project may no longer be compatible with older versions.";

                        var content = (WarningDialog)Data.WarningManager.CreateWarningDialog(m_application, m_application.IconLibrary.FetchDialog(IMPORTPROJECT_CMD).icon,
                                                                                             "Upgrade Project", "Upgrade Project", l_message, "Upgrade Project", "Cancel");
                        content.Accepted += _ => { OpenProject(); };

                        break;
                    }
                case XRTwinProjectManager.ProjectVersionStatus.POST:
                    {
                        string l_message = $"This project was created with a newer version of XRTwin ({m_projectManager.CurrentProject.Version?.ToString() ?? "Unknown"}).\n" +
                                           $"It may not be fully compatible with the current version ({projectExpectedVersion}).\n " +
                                           "\nDo you still want to open the project ?";

                        var content = (WarningDialog)Data.WarningManager.CreateWarningDialog(m_application, m_application.IconLibrary.FetchDialog(IMPORTPROJECT_CMD).icon,
                                                                                             "Open Project", "Open Project", l_message, "Open Project", "Cancel");
                        content.Accepted += _ => { OpenProject(); };

                        break;
                    }
                default:
                    OpenProject();
                    break;
            }
        }

        private void OpenProject()
        {
            if (!m_sceneSerializationController)
            {
                return;
            }

            if (!m_simulationController.XdeChecker.ValidateXDEProcess("Failed to open scene"))
            {
                return;
            }

            if (File.Exists(m_projectManager.CurrentProject.ScenePath))
            {
                m_projectManager.CurrentProject.Metadata.OpeningDate = DateTime.Now;
                m_projectManager.CurrentProject.SaveMetadata();

                XRApplicationMode mode = m_application.CurrentNetworkMode == NetworkMode.HOST ?
                    XRApplicationMode.DESIGN : XRApplicationMode.SIMULATION;

                m_sceneSerializationController.OpenCurrentProject(mode);
            }
            else
            {
                OnProjectItemsUpdated();
            }
        }

        private void ShowInExplorer()
        {
            string path = m_projectManager.GetProjectPath(m_projectManager.CurrentProjectID);
            path = path.Replace(@"/", @"\");
            Process.Start("explorer.exe", @"/select," + path);
        }

        private void OnProjectSaved(XRTwinProject p_project)
        {
            OnProjectItemsUpdated();
        }
        private void OnProjectTaskStarted(object p_sender, ProjectTaskEventArgs p_event)
        {
            string l_cmd = string.Empty;

            switch (p_event.TaskMode)
            {
                case XRTwin.XRTwinProjectManager.ProjectTask.CREATE:
                    return;
                case XRTwin.XRTwinProjectManager.ProjectTask.IMPORT:
                    m_application.LockApplication(this, true);
                    l_cmd = "Import";
                    break;
                case XRTwin.XRTwinProjectManager.ProjectTask.EXPORT:
                    l_cmd = "Export";
                    break;
                case XRTwin.XRTwinProjectManager.ProjectTask.ARCHIVE:
                    m_application.LockApplication(this, true);
                    l_cmd = "Archive";
                    break;
                case XRTwin.XRTwinProjectManager.ProjectTask.DELETE:
                    m_application.LockApplication(this, true);
                    l_cmd = "Delete";
                    break;
                case XRTwin.XRTwinProjectManager.ProjectTask.DUPLICATE:
                    m_application.LockApplication(this, true);
                    l_cmd = "Duplicate";
                    break;
            }
            m_loadingEnded = false;
            var l_dialog = m_application.WindowManager.CreateDialogWindow(PROGRESS_CMD);
            l_dialog.HeaderText = $"{l_cmd} Project";
            l_dialog.CancelAction = delegate (Dialog p_dialog, DialogCancelArgs p_args)
            {
                l_dialog.Content.GetComponent<ProgressDialog>().SetActionText($"Canceling {l_cmd} project");
                p_args.Cancel = true;
                m_projectManager.CancelOperation();
            };
            InitImportProgress(l_dialog.Content, l_cmd);
        }
        private void OnProjectTaskEnded(object p_sender, ProjectTaskEventArgs p_event)
        {
            if (m_progressDialog != null)
            {
                m_progressDialog.CloseDialog();
            }

            if (p_event.TaskMode != XRTwin.XRTwinProjectManager.ProjectTask.EXPORT)
            {
                m_application.LockApplication(this, false);
            }

            m_loadingEnded = true;
            switch (p_event.TaskMode)
            {
                case XRTwin.XRTwinProjectManager.ProjectTask.IMPORT:

                case XRTwin.XRTwinProjectManager.ProjectTask.ARCHIVE:
                case XRTwin.XRTwinProjectManager.ProjectTask.DELETE:
                case XRTwin.XRTwinProjectManager.ProjectTask.DUPLICATE:
                    OnProjectItemsUpdated();
                    break;
            }
        }

        private void InitImportProgress(Transform p_dialog, string p_textHeader)
        {
            m_progressDialog = p_dialog.GetComponent<ProgressDialog>();
            m_progressDialog.Init($"{p_textHeader} project files", "Please Wait ...", 1, 1f, 1f, null);
            m_progressDialog.Closed += OnClosedProgress;
        }

        private void UpdateProgressBar(object p_sender, ProjectTaskProgressEventArgs p_event)
        {
            if (m_progressDialog && !m_loadingEnded)
            {
                m_progressDialog.ProgressBarManager.SetProgress(p_event.Progress);
            }
        }

        private void OnClosedProgress(DialogContent p_obj)
        {
            m_progressDialog = null;
        }

        private void ChangeThumbnailImageBrowser()
        {
            string l_filter = "IMG (*.png; *.jpg; *.jpeg) | *.png; *.jpg; *.jpeg;";
            l_filter = l_filter.TrimEnd("|".ToCharArray());

            OpenFileDialog l_form = new OpenFileDialog
            {
                AutoUpgradeEnabled = false,
                RestoreDirectory = true,
                CheckFileExists = false,
                Multiselect = false,
                Title = "Select New Preview Image",
                Filter = l_filter,
            };
            l_form.InitialDirectory = m_projectManager.CurrentProject.ScreenshotsPath;

            if (l_form.ShowDialog() == DialogResult.OK)
            {
                string l_imageName = Path.GetFileName(l_form.FileName);
                var sourceImagePath = Path.GetFullPath(l_form.FileName);
                string l_newThumbnailPath = Path.Combine(m_projectManager.CurrentProject.ScreenshotsPath, l_imageName);

                if (!sourceImagePath.Equals(Path.GetFullPath(l_newThumbnailPath), StringComparison.OrdinalIgnoreCase))
                {
                    File.Copy(sourceImagePath, l_newThumbnailPath, true);
                }
                ValidateProjectEdition(
                    () =>
                    {
                        m_gridController.SelectedItemData.PreviewImagePath = l_newThumbnailPath;
                        m_projectManager.CurrentProject.Metadata.AutoCaptureThumbnail = false;
                        m_projectManager.CurrentProject.Metadata.PreviewImage = l_imageName;
                    },
                    () =>
                    {
                    }
                );
            }
        }

        private void ValidateProjectEdition(Action p_successCallback, Action p_failCallback)
        {
            XRTwinProjectManager.ProjectVersionStatus status = m_projectManager.CheckProjectCompatibility(m_projectManager.CurrentProject, out Version projectExpectedVersion);

            if (status == XRTwinProjectManager.ProjectVersionStatus.PRIOR)
            {
                string l_message = "You are opening a project created with an older version of XRTwin "
                                + $"{m_projectManager.CurrentProject.Version?.ToString() ?? "Unknown"}. "
                                + $"Do you want to upgrade the project to the newer version {projectExpectedVersion.ToString()}."
                                + "\nThis action is irreversible and you will no longer be able to open the project with an older version of XRTwin.";

                var content = (WarningDialog)Data.WarningManager.CreateWarningDialog(m_application, m_application.IconLibrary.FetchDialog(IMPORTPROJECT_CMD).icon,
                                                                                     "Upgrade Project", "Upgrade Project", l_message, "Upgrade Project", "Cancel");
                content.Accepted += _ =>
                {
                    p_successCallback?.Invoke();
                    m_projectManager.CurrentProject.SaveMetadata();
                };
                content.Rejected += _ =>
                {
                    p_failCallback?.Invoke();
                };
            }
            else
            {
                p_successCallback?.Invoke();
                m_projectManager.CurrentProject.SaveMetadata();
            }
        }

        private void CreateNewProject()
        {
            if (m_sceneSerializationController)
            {
                m_projectManager.CreateProject();
            }
        }

        private void OpenReplayDialog()
        {
            string[] replayFiles = Directory.GetFiles(m_projectManager.CurrentProject.ReplaysPath, $"*.{m_projectManager.ReplayExtension}");
            ReplayManager.OpenReplayDialog(m_application, m_projectManager.CurrentProject.ScenePath, replayFiles);
        }

        public void ApplySearch(string p_search)
        {
            m_gridController.Search(l_itemData =>
            {
                return
                    (l_itemData.Name.IndexOf(p_search, StringComparison.OrdinalIgnoreCase) >= 0) ||
                    (l_itemData.Author.IndexOf(p_search, StringComparison.OrdinalIgnoreCase) >= 0);
            });
        }

        private void OnProjectItemsUpdated(bool p_shouldRefreshProjectFolder = true)
        {
            if (p_shouldRefreshProjectFolder)
            {
                m_projectManager.UpdateProjectFolder();
            }
            List<LauncherItemData> l_currentProjectItems = new List<LauncherItemData>();

            if (m_gridController.Model != null)
            {
                foreach (XRTwinProject l_project in m_projectManager.XRTwinProjects)
                {
                    LauncherItemData l_projectItemData = CreateLauncherItemData(l_project);
                    if (l_projectItemData != null)
                    {
                        l_currentProjectItems.Add(l_projectItemData);
                    }
                }

                var l_priorProjectItemDatas = new List<LauncherItemData>();
                if (m_gridController.Model.Data != null)
                {
                    l_priorProjectItemDatas = l_currentProjectItems.ToList().FindAll(
                        x => m_gridController.Model.Data.All(y => !x.Guid.Equals(y.Guid))
                    );
                }


                m_gridController.Model.Data = l_currentProjectItems;

                if (l_priorProjectItemDatas.Count == 1)
                {
                    m_gridController.SelectItem(l_priorProjectItemDatas.First());
                }
            }

            m_noProjectButton.SetActive(m_projectManager.Projects.Count == 0);
            m_application.ApplyUiAppearance(m_gridController.transform);
        }

        private void OnIsEditableChanged(bool p_isEditable)
        {
            if (!p_isEditable && m_launcherItemInfo.ItemData != null && m_projectManager.CurrentProject != null)
            {
                var l_project = m_projectManager.CurrentProject;
                var l_itemData = m_launcherItemInfo.ItemData;
                ValidateProjectEdition(
                    () =>
                    {
                        l_project.Metadata.Name = l_itemData.Name;
                        l_project.Metadata.Author = l_itemData.Author;
                        l_project.Metadata.Description = l_itemData.Description;
                        l_project.Metadata.Tags = l_itemData.Tags;
                    },
                    () =>
                    {
                        l_itemData.Name = l_project.Metadata.Name;
                        l_itemData.Author = l_project.Metadata.Author;
                        l_itemData.Description = l_project.Metadata.Description;
                        l_itemData.Tags = l_project.Metadata.Tags;
                        m_launcherItemInfo.RefreshView();
                    }
                );
            }
        }

        private void OnLauncherItemClicked(LauncherItemData p_itemData)
        {
            if (m_launcherItemInfo.IsEditable)
            {
                m_launcherItemInfo.SwitchEditable();
            }

            m_projectManager.CurrentProjectID = p_itemData?.Guid ?? string.Empty;

            m_launcherItemInfo.SetItemData(p_itemData);
        }

        private void OnCurrentProjectChanged(XRTwinProject p_project)
        {
            if (p_project == null)
            {
                m_launcherItemInfo.SetItemData(null);
                return;
            }
        }

        public static LauncherItemData CreateLauncherItemData(XRTwinProject p_project)
        {
            LauncherItemData l_projectItemData = new LauncherItemData
            {
                Guid = p_project.Guid,
                Name = p_project.Metadata.Name,
                Author = p_project.Metadata.Author,
                Tags = p_project.Metadata.Tags,
                Description = p_project.Metadata.Description,
                PreviewImagePath = Path.Combine(p_project.ScreenshotsPath, p_project.Metadata.PreviewImage),
                CreationDate = File.GetCreationTime(p_project.ScenePath),
                ModifyDate = File.GetLastWriteTime(p_project.ScenePath),
                OpeningDate = p_project.Metadata.OpeningDate,
            };

            return l_projectItemData;
        }
    }
}
