/*
 * Launcher panel for one project. It shows the project's details and size, lets the user edit its
 * name, author, description and tags, and enables the open-project and create-session buttons.
 * Edits go to a clone taken when editing starts and are copied back to the item data only when the
 * edit toggle turns off. Lock is reset to true on every enable and blocks editing and both buttons
 * until cleared. Create session also needs the application to validate the "createsession"
 * command; otherwise a tooltip explains the upgrade.
 */
using System.Collections.Generic;
using System.IO;
using GARTATRO.RuntimeEditor;
using GARTATRO.String;
using GARTATRO.XRSuite.Launcher;
using GARTATRO.XRSuite.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace XRTwin
{
    public class XRTwinLauncherItemInfo : LauncherItemInfo
    {
        /// <summary>
        /// When true, editing and both panel buttons stay disabled, whatever the caller asks for.
        /// </summary>
        public bool Lock { get; set; }

        [SerializeField] private Tooltip m_createSessionTooltip;
        [SerializeField] private Toggle m_editToggle;
        [SerializeField] private GameObject m_noProjectText;
        [SerializeField] private TextMeshProUGUI m_projectSizeText;
        [SerializeField] private List<GameObject> m_replayElements;
        [SerializeField] private TextMeshProUGUI m_nbReplayText;

        [Header("Asset references")]
        [SerializeField] private XRApplication m_application;
        [SerializeField] private XRTwinProjectManager m_projectSettings;
        
        [Header("Panel buttons")]
        [SerializeField] private XRButton m_openProjectButton;
        [SerializeField] private XRButton m_createSessionButton;

        /// <summary>
        /// Clone that receives the field edits. It is null until editing first starts, and the edit
        /// handlers write into it.
        /// </summary>
        private LauncherItemData m_dataStorage;
        /// <summary>
        /// True from the moment the toggle turns on until the clone's values are written back.
        /// </summary>
        private bool m_isEditing = false;


        private void OnEnable()
        {
            Lock = true; // For Interact Ergonomics (The first item info will be unlocked and the viewer should not access this panel at the beginning)
            m_editToggle.onValueChanged.AddListener(OnEditValueChanged);
            SubscribeInputFieldsEndEdit();
        }

        private void OnDisable()
        {
            m_editToggle.onValueChanged.RemoveListener(OnEditValueChanged);
            UnsubscribeInputFieldsEndEdit();
        }

        protected override void Start()
        {
            base.Start();
            // With no item data, the no-project placeholder text is shown.
            SetNoProjectPlaceholder(m_itemData == null);
        }

        public override void SetItemData(LauncherItemData p_itemData, bool p_setEditable)
        {
            base.SetItemData(p_itemData, p_setEditable);

            SetNoProjectPlaceholder(m_itemData == null);

            if (m_itemData != null)
             {
                // The size comes from the project manager's current project, not from the given
                // item data.
                m_projectSizeText.text = StringManager.ConvertToByteSize(
                    m_projectSettings.CurrentProject.ProjectSize, false);
            }

            if (m_itemData != null)
                UpdateReplayInfo();
        }

        public override void RefreshView()
        {
            base.RefreshView();
            UpdateReplayInfo();
        }

        /// <summary>
        /// The buttons and their parent are activated whatever the flag; only the placeholder text
        /// follows it, and UpdateButtonStates then sets interactability.
        /// </summary>
        private void SetNoProjectPlaceholder(bool p_active)
        {
            m_openProjectButton.transform.parent.gameObject.SetActive(true);
            m_openProjectButton.gameObject.SetActive(true);
            m_createSessionButton.gameObject.SetActive(true);

            m_noProjectText.SetActive(p_active);

            UpdateButtonStates();
        }

        protected override void OnNameEdit(string p_newName)
        {
            m_dataStorage.Name = p_newName;
        }

        protected override void OnAuthorEdit(string p_newAuthor)
        {
            m_dataStorage.Author = p_newAuthor;
        }

        protected override void OnDescriptionEdit(string p_newDescription)
        {
            m_dataStorage.Description = p_newDescription;
        }

        protected override void OnTagsTextEdit(string p_newTags)
        {
            m_dataStorage.Tags = p_newTags;
        }

        /// <summary>
        /// Copies back only the fields that differ; if only the name was changed, only Name is
        /// assigned.
        /// </summary>
        private void WriteProjectDatasInMeta()
        {
            if (m_dataStorage.Name != m_itemData.Name)
                m_itemData.Name = m_dataStorage.Name;

            if (m_dataStorage.Author != m_itemData.Author)
                m_itemData.Author = m_dataStorage.Author;

            if (m_dataStorage.Description != m_itemData.Description)
                m_itemData.Description = m_dataStorage.Description;

            if (m_dataStorage.Tags != m_itemData.Tags)
                m_itemData.Tags = m_dataStorage.Tags;
        }

        /// <summary>
        /// The effective value is !Lock &amp;&amp; requested. For example, with Lock true, a
        /// request for true still yields false, so the toggle goes off.
        /// </summary>
        public override void SetEditable(bool p_editable)
        {
            var editable = !Lock && p_editable;
            if (m_editToggle.isOn != editable)
                m_editToggle.isOn = editable;

            if (m_itemData != null)
            {
                // Turning on takes a fresh clone each time. Turning off writes back only if an
                // edit session was started, so an off with no prior on changes nothing.
                if (m_editToggle.isOn)
                {
                    m_dataStorage = m_itemData.Clone();
                    m_isEditing = true;
                }
                else
                {
                    if (m_isEditing)
                    {
                        WriteProjectDatasInMeta();
                        m_isEditing = false;
                    }
                }
            }

            // The same locked value is passed to the base, so its editable state matches the
            // toggle.
            base.SetEditable(!Lock && p_editable);

            UpdateButtonStates();
        }

        private void UpdateButtonStates()
        {
            var isButtonEnabled = m_itemData != null;

            // Open is interactable only when unlocked, not being edited, and item data is present.
            m_openProjectButton.SetInteractable(!Lock && !IsEditable && isButtonEnabled);

            // Create session needs the same conditions plus a validated "createsession" command.
            var canCreateSession = m_application.ValidateCommand("createsession");
            m_createSessionButton.SetInteractable(canCreateSession &&
                                                  (!Lock && !IsEditable && isButtonEnabled));
            // The tooltip is enabled only when the command is refused, and its text is empty
            // otherwise.
            m_createSessionTooltip.enabled = !canCreateSession;
            m_createSessionTooltip.Text = canCreateSession
                ? string.Empty
                : "Upgrade your licence to access this feature";
        }

        private void UpdateReplayInfo()
        {
            // Lists every file in the current project's replays folder. Directory.GetFiles throws
            // if that folder does not exist.
            var files = new List<string>(Directory.GetFiles(m_projectSettings.CurrentProject.ReplaysPath));
            int nbReplays = 0;

            foreach (var file in files)
            {
                // The comparison is exact and case-sensitive: a.xrreplay and b.json count 1, and
                // C.XRREPLAY is not counted.
                if (Path.GetExtension(file) == ".xrreplay")
                {
                    nbReplays++;
                }
            }

            foreach (var replayElement in m_replayElements)
            {
                // Replay elements are shown only when at least one replay is counted.
                replayElement.SetActive(nbReplays > 0);
            }

            m_nbReplayText.text = nbReplays.ToString();
        }
        
        private void OnEditValueChanged(bool p_value)
        {
            // Toggle values equal to the current editable state are ignored, so only real changes
            // reach SetEditable.
            if(p_value == m_isEditable) return;
            SetEditable(p_value);
        }
    }
}
