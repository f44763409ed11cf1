/*
 * Dialog for editing a webservice address, get and post endpoints, and a list of command rows,
 * with each edit re-raised as a dialog event. Each command row reports changes with its list index
 * and reports its current text when its button is clicked. Start routes row events through the
 * dialog's raisers. Two toggles independently show the settings panel and the commands panel.
 * Property setters write values into the fields, and a warning text is shown briefly and then
 * cleared.
 */
using GARTATRO.RuntimeEditor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace XRTwin
{
    /// <summary>
    /// Webservice settings dialog to manage the webservice settings and commands.
    /// </summary>
    public class WebserviceSettingsDialog : DialogContent
    {
        /// <summary>
        /// One command row, holding an input field and a send button.
        /// </summary>
        [Serializable]
        public class WebserviceCommandItem
        {
            public event Action<int, string> WebserviceCommandChanged;
            public event Action<string> WebserviceCommandSent;

            /// <summary>
            /// Set to the row's list position in the dialog's Start, and 0 until then.
            /// </summary>
            int id;
            public int Id { set => id = value; }
            public TMP_InputField url;
            public Button button;

            /// <summary>
            /// The change event carries the row id, and the send event carries the current text.
            /// </summary>
            public virtual void OnWebserviceCommandChanged(string p_value) => this.WebserviceCommandChanged?.Invoke(id, p_value);
            public virtual void OnWebserviceCommandSent() => this.WebserviceCommandSent?.Invoke(url.text);
        }
        public event Action<string> WebserviceUrlChanged;
        public event Action<string> WebserviceGetChanged;
        public event Action<string> WebservicePostChanged;
        public event Action<int, string> WebserviceCommandChanged;
        public event Action<string> WebserviceCommandSent;

        [SerializeField]
        private Toggle m_settingsToggle;
        [SerializeField]
        private Toggle m_commandsToggle;
        [SerializeField]
        private GameObject m_settingsComponent;
        [SerializeField]
        private GameObject m_commandsComponent;

        [SerializeField]
        private TMP_InputField m_webserviceUrl;
        [SerializeField]
        private TMP_InputField m_webserviceGet;
        [SerializeField]
        private TMP_InputField m_webservicePost;
        [SerializeField]
        private List<WebserviceCommandItem> m_commands;
        [SerializeField]
        private TMP_Text m_warningMessage;

        /// <summary>
        /// Set the webservice url
        /// </summary>
        public string WebserviceUrl { set => m_webserviceUrl.text = value; }
        /// <summary>
        /// Set the webservice get endpoint
        /// </summary>
        public string WebserviceGet { set => m_webserviceGet.text = value; }
        /// <summary>
        /// Set the webservice post endpoint
        /// </summary>
        public string WebservicePost { set => m_webservicePost.text = value; }
        /// <summary>
        /// Set the webservice command
        /// </summary>
        public List<string> WebserviceCommands
        {
            // Fills rows by index. Rows beyond the list are cleared and values beyond the row
            // count are ignored, so three rows with two values leave the third row empty.
            set
            {
                for (int i = 0; i < m_commands.Count; i++)
                {
                    m_commands[i].url.text = i < value.Count ? value[i] : "";
                }
            }
        }
        /// <summary>
        /// Set the warning message
        /// </summary>
        public async void SetWarningMessage(string message)   
        {
            // The text is cleared after about two seconds, checked through repeated Task.Yield
            // calls. Each call clears on its own timer, so a message set 1.5 s after an earlier
            // one is cleared 0.5 s later.
            m_warningMessage.text = message;
            System.DateTime start = DateTime.Now;
            while ((DateTime.Now - start).TotalSeconds < 2) await Task.Yield();
            m_warningMessage.text = "";
        }

        protected override void InitDialog()
        {
            //Remove useless default buttons from dialog
            m_parent.IsOkVisible = false;
            m_parent.IsCancelVisible = false;
        }
        /// <summary>
        /// base.Start runs first, then the listeners are wired.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            m_settingsToggle.onValueChanged.AddListener((p_data) => ToggleUI());
            m_commandsToggle.onValueChanged.AddListener((p_data) => ToggleUI());
            m_webserviceUrl.onValueChanged.AddListener(OnWebserviceUrlChanged);
            m_webserviceGet.onValueChanged.AddListener(OnWebserviceGetChanged);
            m_webservicePost.onValueChanged.AddListener(OnWebservicePostChanged);
            for (int i = 0; i < m_commands.Count; i++)
            {
                // The id is assigned before the listeners are attached, so every change event
                // reports the row's position.
                m_commands[i].Id = i;
                m_commands[i].url.onValueChanged.AddListener(m_commands[i].OnWebserviceCommandChanged);
                m_commands[i].button.onClick.AddListener(m_commands[i].OnWebserviceCommandSent);
                // Item events are relayed through the dialog's own raisers, so handlers
                // subscribed to the dialog at any time receive them.
                m_commands[i].WebserviceCommandChanged += OnWebserviceCommandChanged;
                m_commands[i].WebserviceCommandSent += OnWebserviceCommandSent;
            }
            // ToggleUI is called once here so the initial panel visibility matches the toggles'
            // starting states.
            m_warningMessage.text = "";
            ToggleUI();
        }
        /// <summary>
        /// Each panel follows its own toggle, so both panels can be visible or both hidden.
        /// </summary>
        private void ToggleUI()
        {
            m_settingsComponent.SetActive(m_settingsToggle.isOn);
            m_commandsComponent.SetActive(m_commandsToggle.isOn);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        /// <summary>
        /// The raisers are protected virtual, so subclasses can change how each event is raised.
        /// </summary>
        protected virtual void OnWebserviceUrlChanged(string p_value) => WebserviceUrlChanged?.Invoke(p_value);
        protected virtual void OnWebserviceGetChanged(string p_value) => WebserviceGetChanged?.Invoke(p_value);
        protected virtual void OnWebservicePostChanged(string p_value) => WebservicePostChanged?.Invoke(p_value);
        protected virtual void OnWebserviceCommandChanged(int p_commandId, string p_command) => WebserviceCommandChanged?.Invoke(p_commandId, p_command);
        protected virtual void OnWebserviceCommandSent(string p_command) => WebserviceCommandSent?.Invoke(p_command);
    }
}
