/*
 * Manages two layers of settings: application settings kept in PlayerPrefs, and per-project
 * settings read from and written to the current project's metadata. Awake loads the application
 * settings and pushes the root folder to the project manager. Start builds the
 * PhysicsEngineSettings wrapper, registers the settings command and listens for project loading.
 * When a project starts loading, its metadata becomes a ProjectSettings that is applied without
 * ProjectSettingsApplied, and ProjectSettingsImported is raised instead. Confirming the
 * preferences dialog applies the values, raises ProjectSettingsApplied and saves them back into
 * the metadata.
 */
using GARTATRO.RuntimeEditor;
using GARTATRO.XRSuite.UI;
using System;
using System.Linq;
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Core.Collision;
using RalmeTor.Core.Collision.Monitoring;
using RalmeTor.Studio;

namespace XRTwin.Settings
{
    public class SettingsController : MonoBehaviour, ICommandHandler
    {
        #region Variables

        /// <summary>
        /// This name is both the command registered with the application and the identifier of the
        /// dialog window.
        /// </summary>
        private const string SETTINGS_CMD = "settings";

        [Header("XR Twin settings")]
        [SerializeField]
        private XRApplication m_application;

        [SerializeField]
        private XRTwinProjectManager m_project;

        [Header("XDE / Studio settings")]
        [SerializeField]
        private XdeScene m_xdeScene;

        [SerializeField]
        private XdeCollisionRuleSet m_xdeRules;

        [SerializeField]
        private XdeCollisionGroupsMonitor m_monitor;

        [SerializeField]
        private XdeContactsDisplay m_xdeArrowDisplay;

        [SerializeField]
        private SceneLoader m_sceneLoader;

        private bool m_canOpenProjectSettings;
        private ProjectSettingsDialog m_projectSettingDialog;

        /// <summary>
        /// Stays null until a project starts loading or settings are applied from the dialog.
        /// </summary>
        private ProjectSettings m_currentProjectSettings;
        /// <summary>
        /// This wrapper is created in Start. PhysicPreset and ApplyProjectSettings dereference it,
        /// so they are only usable after Start.
        /// </summary>
        private PhysicsEngineSettings m_physicsEngineSettings;
        private ApplicationSettings m_applicationSettings;

        #endregion

        #region Events

        /// <summary>
        /// Raised when the physics engine has been changed
        /// </summary>
        public event Action PhysicsEngineChanged;

        #endregion

        #region Delegates

        /// <summary>
        /// Delegate for settings() command change event
        /// </summary>
        /// <param name="p_settings"></param>
        public delegate void ProjectSettingsAppliedHandler(ProjectSettings p_settings);

        /// <summary>
        /// Raised only for settings applied from the dialog, not for settings restored when a
        /// project loads.
        /// </summary>
        public event ProjectSettingsAppliedHandler ProjectSettingsApplied;

        /// <summary>
        /// Delegate for settings import event
        /// </summary>
        /// <param name="p_settings"></param>
        public delegate void PlayerSettingsImportedHandler(ProjectSettings p_settings);

        /// <summary>
        /// Raised after a project's metadata has been converted and applied during loading.
        /// </summary>
        public event PlayerSettingsImportedHandler ProjectSettingsImported;

        /// <summary>
        /// Delegate for Application Settings change event
        /// </summary>
        /// <param name="p_settings"></param>
        public delegate void ApplicationSettingsChangedHandler(ApplicationSettings p_settings);

        public event ApplicationSettingsChangedHandler ApplicationSettingsChanged;

        #endregion

        #region Properties 

        /// <summary>
        /// Command available
        /// </summary>
        public string[] Commands => new[] { SETTINGS_CMD };

        /// <summary>
        /// Current physics engine preset
        /// </summary>
        public int PhysicPreset
        {
            // Converts between the preset enum and its integer value in both directions.
            get => (int) m_physicsEngineSettings.GetPresetValues();
            set => m_physicsEngineSettings.SetPresetValues((PhysicsEngineSettings.PhysicsEnginePreset) value);
        }

        public ProjectSettings CurrentProjectSettings => m_currentProjectSettings;

        public ApplicationSettings ApplicationSettings => m_applicationSettings;

        #endregion

        #region Unity methods
        private void Awake()
        {
            LoadApplicationSettings();
            m_currentProjectSettings = null;
            m_canOpenProjectSettings = false;
        }

        private void Start()
        {
            // Wraps the scene, the contact display, the monitor and the collision rules, so the
            // preset and the contact display can be set through one object.
            m_physicsEngineSettings = new PhysicsEngineSettings(m_xdeScene, m_xdeArrowDisplay, m_monitor, m_xdeRules);
            m_physicsEngineSettings.PhysicsEngineChanged += OnPhysicsEngineEngineChanged;
            // Registering lets the application route the settings command to Execute.
            m_application.RegisterHandler(this);
            m_sceneLoader.LoadingStarted += OnProjectLoadingStarted;
        }

        private void OnDestroy()
        {
            m_sceneLoader.LoadingStarted -= OnProjectLoadingStarted;
            m_application.UnregisterHandler(this);
            m_physicsEngineSettings.PhysicsEngineChanged -= OnPhysicsEngineEngineChanged;
        }

        #endregion

        #region ICommandHandler methods

        public bool Validate(MenuItemValidationArgs p_args)
        {
            // This always returns true, so the command is never disabled.
            return true;
        }

        public void Execute(string p_cmd)
        {
            // Any other command name is ignored.
            if (p_cmd == SETTINGS_CMD)
            {
                OpenProjectSettingsDialog();
            }
        }

        #endregion

        /// <summary>
        /// Apply new settings the ApplicationSettings component 
        /// </summary>
        /// <param name="p_newSettings">New settings to apply</param>
        public void SetApplicationSettings(ApplicationSettings p_newSettings)
        {
            // Saves and notifies only when the new value compares unequal to the current one. An
            // equal value is dropped without saving.
            if (m_applicationSettings != p_newSettings)
            {
                m_applicationSettings = p_newSettings;
                SaveApplicationSettings();
                OnApplicationSettingsChanged();
            }
        }

        /// <summary>
        /// Load the Application Settings from PlayerPrefs
        /// </summary>
        private void LoadApplicationSettings()
        {
            // Starting from ApplicationSettings.Default means any key missing from PlayerPrefs
            // keeps its default value.
            m_applicationSettings = ApplicationSettings.Default;
            m_applicationSettings.RootProjectFolder = PlayerPrefs.GetString("ProjectsRootDirectory",
                m_applicationSettings.RootProjectFolder);
            // Booleans are stored as 1 or 0. Any stored integer other than 1 reads back as false.
            m_applicationSettings.ComputeShapeOnImport =
                PlayerPrefs.GetInt("ComputeOnImport", m_applicationSettings.ComputeShapeOnImport ? 1 : 0) == 1;
            m_applicationSettings.ShowPhysicsConsole =
                PlayerPrefs.GetInt("ShowConsole", m_applicationSettings.ShowPhysicsConsole ? 1 : 0) == 1;

            int _navigationInt = PlayerPrefs.GetInt("Navigation", (int)m_applicationSettings.Navigation);
            // The enum is stored in PlayerPrefs as its integer value. These key names must match
            // the ones written in SaveApplicationSettings.
            m_applicationSettings.Navigation = (NavigationSoftware)_navigationInt;

            // This runs from Awake, so only listeners already subscribed by then receive the
            // initial values. It also sets the project manager's root directory.
            OnApplicationSettingsChanged();
        }

        /// <summary>
        /// Save in the player prefs the ApplicationSettings
        /// </summary>
        private void SaveApplicationSettings()
        {
            PlayerPrefs.SetString("ProjectsRootDirectory", m_applicationSettings.RootProjectFolder);
            PlayerPrefs.SetInt("ComputeOnImport", m_applicationSettings.ComputeShapeOnImport ? 1 : 0);
            PlayerPrefs.SetInt("ShowConsole", m_applicationSettings.ShowPhysicsConsole ? 1 : 0);
            PlayerPrefs.SetInt("Navigation", (int)m_applicationSettings.Navigation);
        }

        /// <summary>
        /// Notify that <see cref="m_applicationSettings"/> has changed 
        /// </summary>
        private void OnApplicationSettingsChanged()
        {
            // The project root directory is updated before any listener runs, so handlers already
            // see the new folder.
            m_project.RootDirectory = m_applicationSettings.RootProjectFolder;
            ApplicationSettingsChanged?.Invoke(m_applicationSettings);
        }

        #region Command Settings

        /// <summary>
        /// Open the settings dialog
        /// </summary>
        private void OpenProjectSettingsDialog()
        {
            Dialog _dialog = m_application.WindowManager.CreateDialogWindow(SETTINGS_CMD);
            _dialog.HeaderText = "Preferences";
            // Takes the first ProjectSettingsDialog found in the new window's content.
            m_projectSettingDialog = _dialog.GetDialogContent<ProjectSettingsDialog>().FirstOrDefault();
            // The project settings passed in here can still be null if no project has loaded and
            // nothing has been applied.
            m_projectSettingDialog.InitValues(m_application.CurrentMode, m_currentProjectSettings);

            // Each command opens a new dialog, and its SettingsApplied event is subscribed here.
            m_projectSettingDialog.SettingsApplied += OnProjectSettingsApplied;
        }

        /// <summary>
        /// Handle project settings applied
        /// </summary>
        /// <param name="p_projectSettings"></param>
        private void OnProjectSettingsApplied(ProjectSettings p_projectSettings)
        {
            // The settings are applied and announced first, then copied into the current project's
            // metadata and saved, so a current project must exist.
            ApplyProjectSettings(p_projectSettings);

            var _project = m_project.CurrentProject;

            _project.Metadata.ShowContactArrows = p_projectSettings.CurrentPhysicsSettings.showContactArrows;
            _project.Metadata.Preset = p_projectSettings.CurrentPhysicsSettings.preset;
            _project.Metadata.LOD = p_projectSettings.CurrentGraphicsSettings.levelOfDetail;
            _project.Metadata.MeasureDetailed = p_projectSettings.CurrentGraphicsSettings.measureDetail;
            _project.Metadata.ShadowsEnabled = p_projectSettings.CurrentGraphicsSettings.shadowsEnabled;
            _project.Metadata.SnapMeasure = p_projectSettings.CurrentGraphicsSettings.snapMeasure;

            _project.SaveMetadata();
        }

        /// <summary>
        /// Apply new project settings 
        /// </summary>
        /// <param name="p_projectSettings">New project settings</param>
        /// <param name="p_notify">Notify or not that settings has changed</param>
        private void ApplyProjectSettings(ProjectSettings p_projectSettings, bool p_notify = true)
        {
            m_currentProjectSettings = p_projectSettings;

            // Only the preset, the contact arrows and the shadows reach the scene here.
            // levelOfDetail, measureDetail and snapMeasure are only stored in
            // m_currentProjectSettings and passed along through the events.
            m_physicsEngineSettings.SetPresetValues(p_projectSettings.CurrentPhysicsSettings.preset);
            m_physicsEngineSettings.ShowContacts = p_projectSettings.CurrentPhysicsSettings.showContactArrows;
            m_application.SceneCameraManager.CameraRenderSettings.ShadowsEnabled =
                p_projectSettings.CurrentGraphicsSettings.shadowsEnabled;

            Debug.Log(
                $"ApplicationSettings::ApplySettings: New settings applied {p_projectSettings}");

            // Project loading passes false, so listeners to ProjectSettingsApplied see only the
            // changes made in the dialog.
            if (p_notify)
            {
                ProjectSettingsApplied?.Invoke(p_projectSettings);
            }
        }

        /// <summary>
        /// Method called when the project loading begin
        /// </summary>
        private void OnProjectLoadingStarted()
        {
            // Reads the metadata of the project whose loading has just started.
            var _settings = m_project.CurrentProject.Metadata;

            ProjectSettings.GraphicsSettings _graphSettings = new ProjectSettings.GraphicsSettings()
            {
                levelOfDetail = _settings.LOD,
                measureDetail = _settings.MeasureDetailed,
                shadowsEnabled = _settings.ShadowsEnabled,
                snapMeasure = _settings.SnapMeasure
            };

            var _projectSettings = ProjectSettings.CreateFromValues(
                new ProjectSettings.PhysicsSettings()
                {
                    preset = _settings.Preset,
                    showContactArrows = _settings.ShowContactArrows
                }, _graphSettings);

            // The settings are applied without raising ProjectSettingsApplied, and
            // ProjectSettingsImported is raised afterwards, once the scene already has the values.
            ApplyProjectSettings(_projectSettings, false);
            ProjectSettingsImported?.Invoke(_projectSettings);
        }

        #endregion

        #region Handlers 

        /// <summary>
        /// Method called when the XdeScene changed it's physics engine
        /// </summary>
        private void OnPhysicsEngineEngineChanged()
        {
            // Re-raises the wrapper's event, so listeners don't need a reference to
            // PhysicsEngineSettings.
            PhysicsEngineChanged?.Invoke();
        }

        #endregion
    }
}
