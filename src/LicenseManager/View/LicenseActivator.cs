/*
 * Drives the license activation panel: it reads the key and server fields, shows mode and status
 * visuals, and hands each user action to delegates that a controller assigns. The view can only
 * invoke those delegates, and any left null makes the matching action do nothing. Key edits are
 * trimmed and, when CheckKeyFormat is set, decide whether the activate button is interactable.
 * Listeners are attached in OnEnable and removed in OnDisable.
 */
using LicenseManager.Core;
using LicenseManager.Utilities;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static LicenseManager.Core.LicenseBase;
namespace LicenseManager.View
{
    public class LicenseActivator : MonoBehaviour
    {
        #region Public
        /// <summary>
        /// Pairs a mode's selection toggle with its message label; SetMessage writes the same text
        /// to both panels.
        /// </summary>
        [System.Serializable]
        public struct ActivationPanel
        {
            public Toggle check;
            public TMP_Text errorMessage;
        }
        #endregion

        #region Editor Data
        [SerializeField]
        protected TMP_Text m_title;

        [Header("Activator main components")]
        [SerializeField]
        protected GameObject m_activatorView = null;
        [SerializeField]
        private ModeConfigurator m_modeConfigurator = null;
        [SerializeField]
        protected ActivationPanel m_machine = default;
        [SerializeField]
        protected ActivationPanel m_floating = default;
        [SerializeField]
        protected Button m_activateButton = null;
        [SerializeField]
        private StatusConfigurator m_messageConfigurator = null;

        [Header("Machine Panel")]
        [SerializeField]
        protected TMP_InputField m_inputKey = null;
        [SerializeField]
        private Toggle m_machineMode = null;

        [SerializeField]
        private GameObject m_dropdown = null;

        [SerializeField]
        private Graphic m_online = null;
        [SerializeField]
        private Graphic m_offline = null;

        [Header("Floating Panel")]
        [SerializeField]
        protected TMP_InputField m_serverPortField_ipf = null;
        [SerializeField]
        protected TMP_InputField m_serverIPField_ipf = null;
        #endregion

        #region Utilities
        /// <summary>
        /// Only this class can read these delegates, and other code in the assembly assigns them.
        /// </summary>
        internal System.Action<LicenseType> ActivationModeDelegate { private get; set; }
        internal System.Action<string> KeyDelegate { private get; set; }
        internal System.Action<FileActivation, KeyActivation> FileDelegate { private get; set; }
        internal System.Action<ServerActivation> ConnectionDelegate { private get; set; }
        internal System.Action<string, KeyActivation> RequestDelegate { private get; set; }
        /// <summary>
        /// Decides key validity for the activate button; when it is unset, the button's
        /// interactable state is left as it is.
        /// </summary>
        internal System.Func<string, bool> CheckKeyFormat { private get; set; }
        #endregion

        #region Properties
        public string Title { get => m_title.text; set => m_title.text = value; }
        #endregion

        #region MonoBehaviours
        private void OnEnable()
        {
            m_machine.check.onValueChanged.AddListener(OnActivationModeChanged);
            m_machineMode.onValueChanged.AddListener(OnMachineModeChanged);
            m_inputKey.onValueChanged.AddListener(OnKeyChanged);
            // Rechecks the current key so the button reflects any text that was present before the
            // listeners were attached.
            CheckKeyFormatUIState(m_inputKey.text);
        }
        private void OnDisable()
        {
            m_machine.check.onValueChanged.RemoveListener(OnActivationModeChanged);
            m_machineMode.onValueChanged.RemoveListener(OnMachineModeChanged);
            m_inputKey.onValueChanged.RemoveListener(OnKeyChanged);
        }
        #endregion

        #region Lifecycle
        public void Init(ColorTheme p_colorTheme)
        {
            SetMessage(string.Empty, StatusConfigurator.State.NORMAL);
            // Resets the machine-mode visuals to the online state without touching the toggle.
            OnMachineModeChanged(false);
            CheckKeyFormatUIState(m_inputKey.text);
        }
        #endregion

        #region Public API
        internal void SetActivationMode(LicenseMode p_mode)
        {
            switch (p_mode)
            {
                case LicenseMode.Nodelock:
                    // SetIsOnWithoutNotify skips OnActivationModeChanged, so setting the mode from
                    // code does not call ActivationModeDelegate back.
                    m_machine.check.SetIsOnWithoutNotify(true);
                    m_modeConfigurator.ApplyState(ModeConfigurator.Mode.NODELOCK);
                    break;
                case LicenseMode.Server:
                    m_floating.check.SetIsOnWithoutNotify(true);
                    m_modeConfigurator.ApplyState(ModeConfigurator.Mode.SERVER);
                    break;
                default:
                    break;
            }
        }

        public void SetServer(string p_address, string p_port)
        {
            m_serverIPField_ipf.text = p_address;
            m_serverPortField_ipf.text = p_port;
        }

        public void SetMessage(string p_message, StatusConfigurator.State p_state)
        {
            m_machine.errorMessage.text = p_message;
            m_floating.errorMessage.text = p_message;
            m_messageConfigurator.ApplyState(p_state);
        }

        #endregion

        #region Callbacks
        #region Button Click
        public void OnClickActivateNodelockOnline()
        {
            SetMessage(string.Empty, StatusConfigurator.State.NORMAL);
            // Every space is removed, not only the ends. Writing the field back raises its change
            // listener, which rechecks the key format.
            m_inputKey.text = m_inputKey.text.Replace(" ", "");
            KeyDelegate?.Invoke(m_inputKey.text);
        }

        public virtual void Display(bool p_value)
        {
            m_activatorView.SetActive(p_value);
        }

        public void OnClickGenerateRequestFile()
        {
            SetMessage(string.Empty, StatusConfigurator.State.NORMAL);
            KeyActivation key = new KeyActivation(m_inputKey.text);
            string savePath = string.Empty;
            // A save dialog opens only for a valid key; otherwise RequestDelegate still runs, with
            // an empty path.
            if (key.IsValid)
            {
                savePath = BrowserUtility.GetSavingPath("Save activation request file", string.Empty, "ActivationRequest.xml", "XML file", "xml");
            }
            RequestDelegate?.Invoke(savePath, key);
            Debug.Log("[LicenceController] OnClickGenerateRequestFile - Generation Succeed: The activation file has been successfully generated.\nPlease send it to Contoso Studio.");
        }

        public void OnClickInstallLicenseFile()
        {
            SetMessage(string.Empty, StatusConfigurator.State.NORMAL);
            string installationPath = BrowserUtility.GetLoadingPath("Open activation file", "", "XML file", "xml");
            // The chosen path and the current key go to FileDelegate without any validity check
            // here.
            FileActivation file = new FileActivation(installationPath);
            KeyActivation key = new KeyActivation(m_inputKey.text);
            FileDelegate?.Invoke(file, key);
        }

        public void OnClickConnectToServer()
        {
            SetMessage(string.Empty, StatusConfigurator.State.NORMAL);
            // Spaces are stripped from both fields and written back so the view shows what is
            // sent. The connection delegate runs only when the address and port pass
            // ServerActivation's check.
            m_serverPortField_ipf.text = m_serverPortField_ipf.text.Replace(" ", "");
            m_serverIPField_ipf.text = m_serverIPField_ipf.text.Replace(" ", "");
            ServerActivation server = new ServerActivation(m_serverIPField_ipf.text, m_serverPortField_ipf.text);
            if (server.IsValid)
            {
                ConnectionDelegate?.Invoke(server);
            }
        }
        #endregion
        #endregion

        #region Utilities
        /// <summary>
        /// Subclasses can override this to react differently to the key format result.
        /// </summary>
        protected virtual void OnKeyFormatChecked(bool p_value)
        {
            m_activateButton.interactable = p_value;
        }

        private void CheckKeyFormatUIState(string p_key)
        {
            if (CheckKeyFormat != null)
            {
                OnKeyFormatChecked(CheckKeyFormat(p_key));
            }
        }

        private void OnKeyChanged(string p_key)
        {
            // Writing back the trimmed text can raise this listener again, but the second pass
            // finds nothing left to trim, so the text stops changing.
            m_inputKey.text = p_key.Trim();
            CheckKeyFormatUIState(m_inputKey.text);
        }

        private void OnActivationModeChanged(bool p_value)
        {
            // A checked machine toggle means node-locked mode and LicenseType.Machine; unchecked
            // means server mode and LicenseType.Floating.
            m_modeConfigurator.ApplyState(p_value ? ModeConfigurator.Mode.NODELOCK : ModeConfigurator.Mode.SERVER);
            ActivationModeDelegate?.Invoke(p_value ? LicenseType.Machine : LicenseType.Floating);
        }

        private void OnMachineModeChanged(bool p_value)
        {
            // True shows the dropdown and the offline graphic and hides the online one through
            // canvas alpha; false does the reverse.
            m_dropdown.SetActive(p_value);
            m_online.canvasRenderer.SetAlpha(p_value ? 0 : 1);
            m_offline.canvasRenderer.SetAlpha(p_value ? 1 : 0);
        }
        #endregion
    }
}
