/*
 * Drives a metadata import/export panel whose scope follows the ObjectManager's current target.
 * With a target, each action applies to that object. With none, it applies to the whole scene.
 * Awake locates the managers and the child UI. OnEnable subscribes to TargetChanged and fills the
 * labels, and OnDisable unsubscribes. Each button handler calls MetadataManager and then redraws
 * the counts. The chosen file path lives in MetadataManager.xmlFile, which the static
 * BrowseXmlFile also writes.
 */
using System.Collections;
using System.IO;
using System.Windows.Forms;
using UnityEngine;
using UnityEngine.UI;
using RalmeTor.Studio;
using RalmeTor.Studio.UI;

namespace XRTwin
{
    // Used to import xml to metadata
    public class MetadataLoaderPopup : Popup
    {
        /// <summary>
        /// Both managers are looked up in the scene in Awake, so one of each must exist before this
        /// popup wakes.
        /// </summary>
        MetadataManager m_metadataManager;
        ObjectManager m_objectManager;

        /// <summary>
        /// Values assigned in the inspector are replaced in Awake by lookups through fixed child
        /// names.
        /// </summary>
        [SerializeField] GameObject m_filePanel;
        [SerializeField] GameObject m_importPanel;
        [SerializeField] GameObject m_metadataPanel;
        [SerializeField] GameObject m_scenePanel;

        [SerializeField] InputField m_fileName;
        [SerializeField] Text m_warningMessage;
        [SerializeField] Text m_targetName;
        [SerializeField] Toggle m_importProductToggle;
        [SerializeField] Toggle m_importProcessToggle;
        [SerializeField] Text m_metadataProductValue;
        [SerializeField] Text m_metadataProcessValue;
        [SerializeField] Text m_sceneProductValue;
        [SerializeField] Text m_sceneProcessValue;

        void Awake()
        {
            m_metadataManager = FindObjectOfType<MetadataManager>();
            m_objectManager = FindObjectOfType<ObjectManager>();

            // Each child name must match exactly; a missing child makes Find return null and the
            // chained call throws.
            m_filePanel = transform.Find("FilePanel").gameObject;
            m_importPanel = transform.Find("ImportPanel").gameObject;
            m_metadataPanel = transform.Find("MetadataPanel").gameObject;
            m_scenePanel = transform.Find("ScenePanel").gameObject;

            m_fileName = m_filePanel.transform.Find("FileName").GetComponent<InputField>();
            m_warningMessage = transform.Find("WarningMessage").GetComponent<Text>();
            // The label may sit anywhere under TargetName, since GetComponentInChildren searches
            // nested children too.
            m_targetName = transform.Find("TargetName").GetComponentInChildren<Text>();
            m_importProductToggle = m_importPanel.transform.Find("ImportProductToggle").GetComponent<Toggle>();
            m_importProcessToggle = m_importPanel.transform.Find("ImportProcessToggle").GetComponent<Toggle>();
            m_metadataProductValue = m_metadataPanel.transform.Find("ProductValue").GetComponent<Text>();
            m_metadataProcessValue = m_metadataPanel.transform.Find("ProcessValue").GetComponent<Text>();
            m_sceneProductValue = m_scenePanel.transform.Find("ProductValue").GetComponent<Text>();
            m_sceneProcessValue = m_scenePanel.transform.Find("ProcessValue").GetComponent<Text>();
        }

        void OnEnable()
        {
            // Subscribing here and removing in OnDisable keeps exactly one handler while enabled,
            // however often the popup is toggled.
            m_objectManager.TargetChanged += RefreshTarget;

            // The popup redraws on enable because the file or target may have changed while it was
            // inactive.
            RefreshFileName();
            RefreshTarget();
        }

        void OnDisable()
        {
            m_objectManager.TargetChanged -= RefreshTarget;
        }

        void RefreshFileName()
        {
            // Only the bare file name is shown; the full path stays in the manager.
            m_fileName.text = Path.GetFileNameWithoutExtension(m_metadataManager.xmlFile);
        }

        void RefreshTarget()
        {
            RefreshTargetName();
            RefreshStats();
        }

        void RefreshTargetName()
        {
            // Unity's bool conversion treats a destroyed target like null, so the label falls back
            // to "WHOLE SCENE".
            m_targetName.text = m_objectManager.CurrentTarget ? m_objectManager.CurrentTarget.name : "WHOLE SCENE";
        }

        void RefreshStats()
        {
            // target stats
            if (m_objectManager.CurrentTarget != null)
            {
                // The first count is discarded. Product shows properties+components+geometries and
                // process shows properties+motions, so 3 properties, 1 component and 2 geometries
                // display "6".
                m_metadataManager.GetMetadataCount(m_objectManager.CurrentTarget.gameObject, out int _, out int l_productProperties, out int l_productComponents, out int l_productGeometries, out int l_processProperties, out int l_processMotions);

                m_metadataManager.GetSceneMetadataCount(m_objectManager.CurrentTarget.gameObject, out int _, out int l_metadataProductProperties, out int l_metadataProductComponents, out int l_metadataProductGeometries, out int l_metadataProcessProperties, out int l_metadataProcessMotions);

                m_metadataProductValue.text = (l_productProperties + l_productComponents + l_productGeometries).ToString();
                m_metadataProcessValue.text = (l_processProperties + l_processMotions).ToString();

                m_sceneProductValue.text = (l_metadataProductProperties + l_metadataProductComponents + l_metadataProductGeometries).ToString();
                m_sceneProcessValue.text = (l_metadataProcessProperties + l_metadataProcessMotions).ToString();
            }
            // global stats
            else
            {
                int l_productProperties, l_productComponents, l_productGeometries, l_processProperties, l_processMotions;

                // Same totals as the target branch, but taken from the whole-scene count methods.
                m_metadataManager.GetAllMetadataCount(out _, out l_productProperties, out l_productComponents, out l_productGeometries, out l_processProperties, out l_processMotions);
                m_metadataProductValue.text = (l_productProperties + l_productComponents + l_productGeometries).ToString();
                m_metadataProcessValue.text = (l_processProperties + l_processMotions).ToString();

                m_metadataManager.GetAllSceneMetadataCount(out _, out int l_metadataProductProperties, out int l_metadataProductComponents, out int l_metadataProductGeometries, out int l_metadataProcessProperties, out int l_metadataProcessMotions);
                m_sceneProductValue.text = (l_metadataProductProperties + l_metadataProductComponents + l_metadataProductGeometries).ToString();
                m_sceneProcessValue.text = (l_metadataProcessProperties + l_metadataProcessMotions).ToString();
            }
        }

        void SetWarningMessage(string p_message)
        {
            m_warningMessage.text = p_message;
            // The message is blanked again after 2 seconds.
            StartCoroutine(SetWarningMessageInDt(2, ""));
        }

        IEnumerator SetWarningMessageInDt(float p_dt, string p_message)
        {
            // WaitForSeconds counts scaled game time, so the delay stretches if the time scale is
            // lowered.
            yield return new WaitForSeconds(p_dt);
            m_warningMessage.text = p_message;
        }

        public void OnFileBrowse()
        {
            // Passing false allows a file name that does not exist yet, as export needs. The label
            // is refreshed whether or not the dialog was confirmed.
            BrowseXmlFile(m_metadataManager, false);
            RefreshFileName();
        }

        public void OnFileImport()
        {
            // Import needs an existing file. The empty check runs first so an unset path gets the
            // same warning.
            if (m_metadataManager.xmlFile.Length == 0 || !File.Exists(m_metadataManager.xmlFile))
            {
                SetWarningMessage("Please specify a valid xml file.");
                return;
            }
            // The two toggles choose which categories, product and process, are read from the
            // file.
            m_metadataManager.ImportMetadata(m_importProductToggle.isOn, m_importProcessToggle.isOn);
            RefreshStats();
        }

        public void OnFileExport()
        {
            // Export only requires a non-empty path, since the file need not exist beforehand.
            if (m_metadataManager.xmlFile.Length == 0)
            {
                SetWarningMessage("Please specify a valid xml file.");
                return;
            }
            if (m_objectManager.CurrentTarget == null)
                m_metadataManager.ExportAllSceneMetadata();
            else
                m_metadataManager.ExportSceneMetadata(m_objectManager.CurrentTarget.gameObject);
        }

        /// <summary>
        /// This and the following handlers share one pattern: whole-scene call when no target is
        /// selected, per-object call otherwise, then a count refresh.
        /// </summary>
        public void OnClearMetadata()
        {
            if (m_objectManager.CurrentTarget == null)
                m_metadataManager.ClearAllMetadata();
            else
                m_metadataManager.ClearMetadata(m_objectManager.CurrentTarget.gameObject);
            RefreshStats();
        }

        public void OnApplyMetadata()
        {
            if (m_objectManager.CurrentTarget == null)
                m_metadataManager.ApplyAllMetadata();
            else
                m_metadataManager.ApplyMetadata(m_objectManager.CurrentTarget.gameObject);
            RefreshStats();
        }

        public void OnExtractMetadata()
        {
            if (m_objectManager.CurrentTarget == null)
                m_metadataManager.ExtractAllMetadataFromScene();
            else
                m_metadataManager.ExtractMetadataFromScene(m_objectManager.CurrentTarget.gameObject);
            RefreshStats();
        }

        public void OnClearProducts()
        {
            if (m_objectManager.CurrentTarget == null)
                m_metadataManager.ClearAllProducts();
            else
                m_metadataManager.ClearProducts(m_objectManager.CurrentTarget.gameObject);
            RefreshStats();
        }

        public void OnClearProcesses()
        {
            if (m_objectManager.CurrentTarget == null)
                m_metadataManager.ClearAllProcesses();
            else
                m_metadataManager.ClearProcesses(m_objectManager.CurrentTarget.gameObject);
            RefreshStats();
        }

        /// <summary>
        /// Returns true and stores the chosen path only when the user confirms with OK. Cancelling
        /// leaves xmlFile unchanged.
        /// </summary>
        public static bool BrowseXmlFile(MetadataManager p_metadataManager, bool p_checkFile)
        {
            // RestoreDirectory puts the process's current directory back after the dialog closes,
            // and CheckFileExists follows the caller's flag.
            OpenFileDialog l_browser = new OpenFileDialog
            {
                AutoUpgradeEnabled = false,
                RestoreDirectory = true,
                CheckFileExists = p_checkFile
            };

            // With no path yet the dialog opens in Application.dataPath; otherwise it opens in the
            // folder of the current file.
            if (p_metadataManager.xmlFile.Length == 0)
            {
                l_browser.InitialDirectory = UnityEngine.Application.dataPath;
            }
            else
            {
                l_browser.InitialDirectory = Path.GetDirectoryName(p_metadataManager.xmlFile);
            }
            // The filter string pairs a label and a pattern separated by '|', so only .xml files
            // are listed.
            l_browser.Filter = "All files (*.xml)|*.xml";
            if (l_browser.ShowDialog() == DialogResult.OK)
            {
                p_metadataManager.xmlFile = l_browser.FileName;
                return true;
            }
            return false;
        }
    }
}
