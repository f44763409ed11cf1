/*
 * A side panel that edits session metadata (name, author, site, workstation, description), picks a
 * destination folder or an existing .xrreplay file through Windows Forms dialogs, and builds the
 * record file name. Every field edit is copied into the shared CustomSessionData and immediately
 * serialized. In Start, the saved XML is loaded into the inputs before the date and file name are
 * derived. The date has to be set first because GetXrReplayFilename reads it. The panel also
 * resizes itself and adjusts the main camera's viewport when collapsed or expanded.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Windows.Forms;
using System.IO;
using System;

namespace XRTwin
{
    public class SaveRecordPanel : MonoBehaviour
    {
        [SerializeField] private RecordPanel m_recordPanel;
        [SerializeField] private UnityEngine.UI.Button m_dropRightButton;
        [SerializeField] private Text m_dateText;
        [SerializeField] private InputField m_authorInput;
        [SerializeField] private InputField m_siteInput;
        [SerializeField] private InputField m_workstationInput;
        [SerializeField] private InputField m_descriptionInput;
        [SerializeField] private Toggle m_saveAsNewToggle;
        [SerializeField] private Toggle m_replaceToggle;
        [SerializeField] private GameObject m_saveAsNewForm;
        [SerializeField] private GameObject m_replaceForm;
        [SerializeField] private Text m_recordFileText;
        [SerializeField] private InputField m_recordNameInput;
        [SerializeField] private Text m_fileNameText;
        [SerializeField] private InputField m_existingFileInput;
        public InputField m_destinationInput;
        /// <summary>
        /// Last full record path built by GetXrReplayFilename, kept without the .xrreplay
        /// extension.
        /// </summary>
        [SerializeField] private string m_finalPath;
        private CustomSessionData m_sessionData;
        [SerializeField] public string m_defaultDirectoryPath;
        /// <summary>
        /// Starts true, so the first CollapsePanel call widens the panel to 550.
        /// </summary>
        private bool m_isCollapse;
        private CameraManager m_cameraManager;

        private void OnEnable()
        {
            // A camera manager is created for the main camera on each enable, and OnDestroy asks
            // it to reset the camera.
            m_cameraManager = new CameraManager(Camera.main);
        }

        private void OnDestroy()
        {
            m_cameraManager.ResetCamera();
        }

        private void Start()
        {
            m_isCollapse = true;
            m_saveAsNewToggle.isOn = true;
            m_sessionData = FindObjectOfType<CustomSessionData>();

            InitUI();
            SetDateText();
            // This runs before SetDefaultDirectory, so the first file name is built from whatever
            // m_destinationInput held at that point.
            SetRecordFileText();
            SetDefaultDirectory();
            DisplaySaveForm();
        }

        private void InitUI()
        {
            m_sessionData.InitXML();
            m_siteInput.text = m_sessionData.m_site;
            m_authorInput.text = m_sessionData.m_author;
            m_workstationInput.text = m_sessionData.m_workstation;
            m_descriptionInput.text = m_sessionData.m_description;
            m_recordNameInput.text = m_sessionData.m_sessionName;
        }

        public void DisplaySaveForm()
        {
            m_saveAsNewForm.SetActive(m_saveAsNewToggle.isOn);
            m_replaceForm.SetActive(m_replaceToggle.isOn);
        }

        public void CollapsePanel()
        {
            // The current flag is passed before it is flipped. Width 550 is used when it is true
            // and 0 when it is false, and the arrow graphic is turned 180 degrees each time.
            m_cameraManager.ChangeCameraRectUI(m_isCollapse);

            RectTransform rt = this.GetComponent<RectTransform>();
            rt.sizeDelta = m_isCollapse == true ? new Vector2(550, rt.sizeDelta.y) : new Vector2(0, rt.sizeDelta.y);
            m_recordPanel.SetViewports();

            m_isCollapse = !m_isCollapse;
            m_dropRightButton.targetGraphic.rectTransform.Rotate(0f, 180f, 0f);
        }

        public void SetRecordFileText()
        {
            // Only the file name part is shown and stored as the record name; the folder part
            // comes from the destination input.
            string fileName = Path.GetFileName(GetXrReplayFilename());
            m_recordFileText.text = fileName;
            m_sessionData.m_recordName = m_recordFileText.text;
        }

        public void SetDateText()
        {
            string format = "yyyy/MM/dd HH:mm:ss";
            m_sessionData.m_date = DateTime.Now.ToString(format);
            m_dateText.text = DateTime.Now.ToString(format);
        }

        private void SetDefaultDirectory()
        {
            // Falls back to the user's Documents folder when no directory is stored or the stored
            // one no longer exists.
            if (m_sessionData.m_directory == string.Empty || !Directory.Exists(m_sessionData.m_directory))
            {
                m_destinationInput.text = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                m_existingFileInput.text = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            }
            else
            {
                m_destinationInput.text = m_sessionData.m_directory;
                m_existingFileInput.text = m_sessionData.m_directory;
            }
        }

        public void OnEndEditName()
        {
            SetRecordFileText();
            m_sessionData.m_sessionName = m_recordNameInput.text;
            m_sessionData.SerializeSessionData();
        }

        public void OnEndEditSite()
        {
            m_sessionData.m_site = m_siteInput.text;
            m_sessionData.SerializeSessionData();
        }

        public void OnEndEditAuthor()
        {
            m_sessionData.m_author = m_authorInput.text;
            m_sessionData.SerializeSessionData();
        }

        public void OnEndEditWorkstation()
        {
            m_sessionData.m_workstation = m_workstationInput.text;
            m_sessionData.SerializeSessionData();
        }

        public void OnEndEditDescription()
        {
            // A description that is exactly one tab character restores the previous value.
            // Otherwise only the text before the first tab is kept, so "abc\tdef" is stored as
            // "abc".
            if (m_descriptionInput.text != "\t")
            {
                m_sessionData.m_description = m_descriptionInput.text.Split('\t')[0];
                m_sessionData.SerializeSessionData();
            }
            else
            {
                m_descriptionInput.text = m_sessionData.m_description;
            }
        }

        public void ResetSessionData()
        {
            m_sessionData.m_site = m_siteInput.text = string.Empty;
            m_sessionData.m_author = m_authorInput.text = string.Empty;
            m_sessionData.m_workstation = m_workstationInput.text = string.Empty;
            m_sessionData.m_description = m_descriptionInput.text = string.Empty;
            m_sessionData.SerializeSessionData();
        }

        public void SelectFolder()
        {
            using (var folderDialog = new FolderBrowserDialog())
            {
                // Appending a separator before GetDirectoryName makes it return the folder itself.
                // For example, "D:\Rec" gives "D:\Rec" rather than its parent.
                folderDialog.SelectedPath = m_destinationInput.text.Length == 0 ? UnityEngine.Application.dataPath : Path.GetDirectoryName(m_destinationInput.text + "\\");
                if (folderDialog.ShowDialog() == DialogResult.OK)
                {
                    m_destinationInput.text = folderDialog.SelectedPath;
                    m_sessionData.m_directory = m_destinationInput.text;
                    m_sessionData.SerializeSessionData();
                }
            }
        }

        public void SelectFile()
        {
            using (OpenFileDialog openFileDlg = new OpenFileDialog())
            {
                openFileDlg.AutoUpgradeEnabled = false;
                openFileDlg.RestoreDirectory = true;
                openFileDlg.Title = "Find a folder";
                openFileDlg.InitialDirectory = m_existingFileInput.text.Length == 0 ? UnityEngine.Application.dataPath : Path.GetDirectoryName(m_existingFileInput.text + "\\");
                openFileDlg.Filter = "Record files (*.xrreplay)|*.xrreplay";
                if (openFileDlg.ShowDialog() == DialogResult.OK)
                {
                    m_existingFileInput.text = openFileDlg.FileName;
                    m_fileNameText.text = Path.GetFileName(openFileDlg.FileName);
                    // Stores the folder of the chosen file by cutting its name out of the full
                    // path. For example, "D:\Rec\run.xrreplay" leaves "D:\Rec\".
                    m_sessionData.m_directory = m_existingFileInput.text.Replace(m_fileNameText.text, string.Empty);
                    m_sessionData.SerializeSessionData();
                }
            }
        }

        public void Save()
        {
            m_sessionData.UpdateSessionData();
        }

        public string GetXrReplayFilename()
        {
            // The date format turns '/' into '_', drops ':' and turns the space into "__". A
            // record named "Line" therefore yields "Line_yyyy_MM_dd__HHmmss.xrreplay". An empty
            // name yields "noname_yyyy_MM_dd__HHmmss.xrreplay".
            string formatDate = m_sessionData.m_date.Replace('/', '_').Replace(":", string.Empty).Replace(" ", "__");
            string recordName = m_recordNameInput.text;
            m_finalPath = Path.Combine(m_destinationInput.text, (recordName == string.Empty ? string.Empty : recordName + "_") + (recordName == string.Empty ? "noname_" + formatDate : formatDate));
            return m_finalPath + ".xrreplay";
        }
    }
}
