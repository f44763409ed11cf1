/*
 * Saves a project by writing the data model on a background Worker and the scene objects through
 * the shared SceneLoader, after moving the existing files aside. SubscribeEvents must be called
 * before saving, so that the scene loader's SavingEnded event reaches this service. Each side sets
 * a done flag and a success flag, and whichever side finishes second calls OnSavingEnd. On success
 * that step deletes the backups, saves the project metadata, may capture a thumbnail, closes the
 * dialog, unlocks the application and raises SceneSaved. TickProgress averages both sides for the
 * progress bar.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GARTATRO.RuntimeEditor;
using UnityEngine;
using RalmeTor.Studio;
using XRTwin.AppLogic.Scene;
using XRTwin.Data;

namespace XRTwin.AppLogic.Scene
{
    /// <summary>
    /// Saves a project's data model and scene side by side. Before writing, each existing file is
    /// moved to a ".bak" copy; the copies are deleted only after the scene and data saves succeed.
    /// </summary>
    public class SceneSaverService
    {
        /// <summary>
        /// Raised only at the end of a successful save, after the application is unlocked.
        /// </summary>
        public event System.Action SceneSaved; 
        readonly XRApplication m_application;
        readonly XRTwinProjectManager m_projectManager;
        readonly SceneLoader m_sceneLoader;
        readonly CameraCaptureThumbnailController m_thumbnailCamera;

        readonly string m_progressCmd;
        WarningManager m_warningManager;

        ProgressDialog m_savingSceneProgress;

        /// <summary>
        /// The done flags gate OnSavingEnd, and the success flags decide between keeping and
        /// deleting backups.
        /// </summary>
        bool m_hasSavedXrScene;
        bool m_hasSavedXrdata;
        bool m_xrSceneSucceeded;
        bool m_xrDataSucceeded;
        /// <summary>
        /// Progress of the data-model task, averaged with the scene progress in TickProgress.
        /// </summary>
        float m_dataModelProgress;

        /// <summary>
        /// The paths are captured at the start because OnSavingEnd runs later, from the completion
        /// callbacks.
        /// </summary>
        string m_currentProjectId;
        string m_currentScenePath;
        string m_currentDataPath;

        public bool IsWorking { get; private set; }

        public SceneSaverService(XRApplication p_application, XRTwinProjectManager p_projectManager, SceneLoader p_sceneLoader, CameraCaptureThumbnailController p_thumbnailCamera, string p_progressCmd)
        {
            m_application = p_application;
            m_projectManager = p_projectManager;
            m_sceneLoader = p_sceneLoader;
            m_thumbnailCamera = p_thumbnailCamera;

            m_progressCmd = p_progressCmd;
            m_warningManager = new WarningManager(m_application);

            m_hasSavedXrScene = false;
            m_hasSavedXrdata = false;
            m_currentScenePath = string.Empty;
            m_currentDataPath = string.Empty;
        }
        public void SubscribeEvents()
        {
            m_sceneLoader.SavingEnded += OnSavingXrsceneEnd;
        }
        public void UnsubscribeEvents()
        {
            m_sceneLoader.SavingEnded -= OnSavingXrsceneEnd;
        }
        public async Task SaveScene(XRTwinProject p_project, bool p_saveDataModel = true)
        {
            m_application.LockApplication(this, true);
            IsWorking = true;

            // When the data model is skipped, the data side starts out done and successful, so the
            // scene callback alone ends the save.
            m_hasSavedXrdata = !p_saveDataModel;
            m_xrDataSucceeded = true;
            m_hasSavedXrScene = false;
            m_currentProjectId = p_project.Guid;
            m_currentScenePath = p_project.ScenePath;
            m_currentDataPath = p_project.DataPath;

            Debug.Log($"[{GetType().Name}] Saving project {p_project}");

            OnSavingSceneStarted();

            if (p_saveDataModel)
            {
                // The data path is copied into locals for the background lambda and the worker.
                var l_xrDataPath = m_currentDataPath;
                var l_xrDataBackup = l_xrDataPath + ".bak";
                // Moving the old file runs on a thread-pool thread, and awaiting it keeps the new
                // save from writing before the old file has been moved aside.
                await Task.Run(() =>
                {
                    CreateBackupFile(l_xrDataPath, l_xrDataBackup); 
                });
                // The data save is already running while the scene file is moved to its backup
                // below.
                var l_worker = new GARTATRO.Tasks.Worker(m_application.DataModel.CreateSaveSceneTask(l_xrDataPath));
                l_worker.TaskProgressChanged += OnSavingDataModelProgress;
                l_worker.TaskCompleted += OnSavingXrdataEnd;
                l_worker.Execute(GARTATRO.Tasks.TaskCancellation.Empty);
            }

            await Task.Run(() =>
            {
                CreateBackupFile(m_currentScenePath, m_currentScenePath + ".bak");
            });
            // The path is set on the shared loader right before the save begins.
            m_sceneLoader.scenePath = m_currentScenePath;
            m_sceneLoader.SaveSceneObjectsAsync();
        }
        public void TickProgress()
        {
            if (m_savingSceneProgress != null)
            {
                // Example: data at 1.0 and scene at 0.5 give 0.75; without a dialog nothing is
                // updated.
                var l_sceneProgress = (m_dataModelProgress + m_sceneLoader.SavingProgress) / 2;
                m_savingSceneProgress.ProgressBarManager.SetProgress(l_sceneProgress);
            }
        }

        void OnSavingSceneStarted()
        {
            // No dialog is shown in launcher mode, and the later steps guard against its absence
            // with null checks.
            if (m_application.CurrentMode != XRApplicationMode.LAUNCHER)
            {
                var l_existingDialog = m_application.WindowManager.CreateDialogWindow(m_progressCmd);
                l_existingDialog.HeaderText = "XR Scene Saving";
                InitSavingSceneProgress(l_existingDialog);
            }
        }
        void InitSavingSceneProgress(Dialog p_dialog)
        {
            m_savingSceneProgress = p_dialog.GetDialogContent<ProgressDialog>().FirstOrDefault();
            m_savingSceneProgress.Init("Saving Scene file", "Please Wait ...", 1, 1, 1);
            // Closing the dialog clears the field, so TickProgress stops updating it.
            m_savingSceneProgress.Closed += OnProgressClosed;
        }
        void OnProgressClosed(DialogContent p_dialog)
        {
            m_savingSceneProgress = null;
        }
        void OnSavingDataModelProgress(object p_sender, GARTATRO.Tasks.TaskProgressChangedEventArgs p_event)
        {
            m_dataModelProgress = p_event.Progress;
        }
        void OnSavingXrdataEnd(object p_sender, GARTATRO.Tasks.TaskCompletedEventArgs p_event)
        {
            // Only a COMPLETED status counts as success; any other status counts as a data
            // failure.
            m_xrDataSucceeded = p_event.Status == GARTATRO.Tasks.TaskState.COMPLETED;
            m_hasSavedXrdata = true;

            if (m_hasSavedXrdata && m_hasSavedXrScene)
            {
                OnSavingEnd();
            }
        }
        void OnSavingXrsceneEnd(bool p_success)
        {
            // The success flag comes from the scene loader's SavingEnded event.
            m_xrSceneSucceeded = p_success;
            m_hasSavedXrScene = true;

            if (m_hasSavedXrdata && m_hasSavedXrScene)
            {
                OnSavingEnd();
            }
        }
        /// <summary>
        /// Runs once both sides report done. On a scene or data failure the backups are kept on disk,
        /// the app returns to the launcher and unlocks, and SceneSaved is not raised.
        /// </summary>
        void OnSavingEnd()
        {
            if (!m_xrSceneSucceeded || !m_xrDataSucceeded)
            {
                Debug.LogWarning("[" + GetType().Name + "] Failed to save scene");
                m_warningManager.OpenWarningDialog(
                    m_application.IconLibrary.FetchDialog("warning").icon,
                    "Save error",
                    "The save process has encountered an issue and cannot be completed. ",
                    "Please contact support@vendor.example for assistance."
                    );

                m_application.SwitchMode(XRApplicationMode.LAUNCHER);
                m_application.LockApplication(this, false);
                return;
            }
            else
            {
                Debug.Log("[" + GetType().Name + "] Scene saved successfully, delete backup files");
                var l_xrDataBackupFile = m_currentDataPath + ".bak";
                var l_xrSceneBackupFile = m_currentScenePath + ".bak";

                DeleteBackup(l_xrDataBackupFile, l_xrSceneBackupFile);
                Debug.Log("[" + GetType().Name + "] Backup files deleted");
            }

            // Project metadata is written only after both files saved and the backups were
            // removed.
            m_projectManager.SaveProject(m_currentProjectId);
            // A thumbnail is captured only in design mode, with auto-capture enabled and an
            // environment present, into ScreenshotsPath/ProjectThumbnail.png.
            if (m_application.CurrentMode == XRApplicationMode.DESIGN &&
                m_projectManager.CurrentProject.Metadata.AutoCaptureThumbnail &&
                m_application.DataModel.Managers.Environments.Current != null)
            {
                var l_thumbnailPath = Path.Combine(m_projectManager.CurrentProject.ScreenshotsPath, "ProjectThumbnail.png");
                m_thumbnailCamera.CaptureThumbnail(l_thumbnailPath);
            }

            if (m_application.CurrentMode != XRApplicationMode.LAUNCHER && m_savingSceneProgress != null)
            {
                m_savingSceneProgress.CloseDialog();
            }

            // Unlocking comes before SceneSaved, so its handlers see an unlocked application.
            m_application.LockApplication(this, false);

            SceneSaved?.Invoke();
            m_currentScenePath = string.Empty;
            m_currentDataPath = string.Empty;
            IsWorking = false;
        }
        void CreateBackupFile(string p_saveFile, string p_backupFile)
        {
            // Nothing happens when no file exists yet, as on a first save; any older backup is
            // deleted first, since File.Move without the overwrite option fails on an existing
            // target, and File.Delete does not throw when the file is missing.
            if (File.Exists(p_saveFile))
            {
                File.Delete(p_backupFile);
                File.Move(p_saveFile, p_backupFile);
            }
        }
        void DeleteBackup(string p_xrDataBackupFile, string p_xrScenebackupFile)
        {
            // Each backup is checked on its own, since the data backup is absent when the data
            // model was skipped or had no earlier file.
            if (File.Exists(p_xrDataBackupFile))
            {
                File.Delete(p_xrDataBackupFile);
            }
            if (File.Exists(p_xrScenebackupFile))
            {
                File.Delete(p_xrScenebackupFile);
            }
        }
    }
}
