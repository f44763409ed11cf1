/*
 * Mirrors the stored application settings into this page's controls and writes each user change
 * back through the settings controller. On enable it fills the toggles and the path label from
 * SettingsController.ApplicationSettings, then attaches listeners, and it hides the launcher's
 * license buttons while the page is shown. On disable it detaches those listeners and restores the
 * buttons. Every edit follows the same path, including navigation changes forwarded by
 * NavigationSettings: read the controller's current settings, change one field, then hand the
 * result to SetApplicationSettings, which saves and broadcasts it.
 */
using GARTATRO.XRSuite.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using LicenseManager;
using System.Windows.Forms;

namespace XRTwin.Settings
{
    public class ApplicationSettingsPage : TabViewPage
    {
        /// <summary>
        /// NavigationSettings.NavigationChanged uses this signature, so that event can be routed
        /// straight into OnSettingsChange.
        /// </summary>
        public delegate void ApplicationSettingsChanged(ApplicationSettings p_applicationSettings);

        [Header("Application settings")]
        [SerializeField]
        private XRApplication m_application;

        [Header("References")]
        [SerializeField]
        private XRButton m_openFolderBrowserDialog;

        [SerializeField]
        private TextMeshProUGUI m_rootProjectPath;

        [SerializeField]
        private Toggle m_computeShapeToggle;

        [SerializeField]
        private Toggle m_showConsoleToggle;

        [SerializeField]
        private NavigationSettings m_navigationSettings;

        private LauncherController m_launcher;

        private void Awake()
        {
            m_application.ApplyUiAppearance(this.transform);
            // OnEnable and OnDisable both iterate the launcher's ButtonLicenses, so it is resolved
            // here. Awake runs before the first OnEnable, so the field is already set by then. A
            // page with no LauncherController above it would fail on enable.
            m_launcher = GetComponentInParent<LauncherController>();
        }

        private void OnEnable()
        {
            m_application.DebugModeEnabled += DebugModeChanged;
            // This call is made once by hand so the console row matches the current debug state at
            // once, without waiting for the next change event.
            DebugModeChanged(m_application.IsDebugModeEnabled);

            var _settings = m_application.SettingsController.ApplicationSettings;

            // The controls are filled before the listeners below are attached, so setting isOn
            // here does not write the unchanged values back to the controller.
            m_computeShapeToggle.isOn = _settings.ComputeShapeOnImport;
            m_showConsoleToggle.isOn = _settings.ShowPhysicsConsole;
            m_rootProjectPath.text = _settings.RootProjectFolder;

            m_openFolderBrowserDialog.onClick.AddListener(OpenFolderBrowserDialog);
            m_computeShapeToggle.onValueChanged.AddListener(SetComputeShapeOnImport);
            m_showConsoleToggle.onValueChanged.AddListener(SetShowConsole);
            m_navigationSettings.NavigationChanged += OnSettingsChange;

            // The launcher's license buttons stay hidden for as long as this page is enabled.
            foreach (var xrButtonLicense in m_launcher.ButtonLicenses)
            {
                xrButtonLicense.button.gameObject.SetActive(false);
            }
        }

        void OnDisable()
        {
            m_application.DebugModeEnabled -= DebugModeChanged;
            // RemoveAllListeners clears every listener on these controls, not only the ones added
            // in OnEnable.
            m_openFolderBrowserDialog.onClick.RemoveAllListeners();
            m_computeShapeToggle.onValueChanged.RemoveAllListeners();
            m_showConsoleToggle.onValueChanged.RemoveAllListeners();
            m_navigationSettings.NavigationChanged -= OnSettingsChange;

            foreach (var xrButtonLicense in m_launcher.ButtonLicenses)
            {
                xrButtonLicense.button.gameObject.SetActive(true);
                // Each button is shown again, and it is made interactable only when the license
                // state is VALID.
                m_launcher.SetInteractableButtonFromLicence(xrButtonLicense, m_application.License.Status.state == LicenseState.VALID);
            }
        }

        private void DebugModeChanged(bool p_value)
        {
            // This hides the toggle's parent object, so the whole console row disappears outside
            // debug mode.
            m_showConsoleToggle.transform.parent.gameObject.SetActive(p_value);
        }

        private void OpenFolderBrowserDialog()
        {
            FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog
            {
                ShowNewFolderButton = true,
                Description = "Choose Project Directory "
            };

            // ShowDialog blocks until the dialog closes. Any result other than OK leaves the label
            // and the settings unchanged.
            if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
            {
                var _folder = folderBrowserDialog.SelectedPath;
                m_rootProjectPath.text = _folder;

                var _settings = m_application.SettingsController.ApplicationSettings;
                _settings.RootProjectFolder = _folder;
                OnSettingsChange(_settings);
            }
        }

        private void SetComputeShapeOnImport(bool p_value)
        {
            var _settings = m_application.SettingsController.ApplicationSettings;
            _settings.ComputeShapeOnImport = p_value;
            OnSettingsChange(_settings);
        }

        private void SetShowConsole(bool p_value)
        {
            var _settings = m_application.SettingsController.ApplicationSettings;
            _settings.ShowPhysicsConsole = p_value;
            OnSettingsChange(_settings);
        }

        private void OnSettingsChange(ApplicationSettings p_newSettings)
        {
            // SetApplicationSettings saves to PlayerPrefs and raises ApplicationSettingsChanged,
            // but only when the value differs from the one it holds.
            m_application.SettingsController.SetApplicationSettings(p_newSettings);
        }
    }
}
