/*
 * Lists and edits the current target's metadata entries through a window of m_numItems rows
 * starting at entry m_initItemId. Row r shows entry m_initItemId + r. The view redraws on target
 * change, import end and extract end. These subscriptions are paired between OnEnable and
 * OnDisable. Edit handlers call static MetadataManager methods and then redraw, and do nothing
 * when no target is selected.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using RalmeTor.Studio;
using RalmeTor.Studio.Metadata;
using RalmeTor.Studio.UI;

namespace XRTwin
{
    public class MetadataPopup : Popup
    {
        ObjectManager m_objectManager;
        MetadataManager m_metadataManager;

        [SerializeField] GameObject m_targetPanel;
        [SerializeField] GameObject m_validPanel;
        [SerializeField] GameObject m_metadataPanel;
        [SerializeField] Text m_targetName;
        [SerializeField] Text m_numItemsLabel;

        /// <summary>
        /// These four lists are parallel by row number and each needs at least m_numItems elements,
        /// or the refresh loop indexes past the end.
        /// </summary>
        [SerializeField] List<GameObject> m_items = new List<GameObject>();
        [SerializeField] List<Text> m_itemsId = new List<Text>();
        [SerializeField] List<Text> m_itemsKeyword = new List<Text>();
        [SerializeField] List<InputField> m_itemsValue = new List<InputField>();

        [SerializeField] InputField m_newKeyword;

        /// <summary>
        /// Scroll offset: the index of the entry shown in the first row.
        /// </summary>
        int m_initItemId = 0;
        int m_numItems = 5;

        void Awake()
        {
            m_metadataManager = FindObjectOfType<MetadataManager>();
            m_objectManager = FindObjectOfType<ObjectManager>();
        }

        void OnEnable()
        {
            m_objectManager.TargetChanged += OnTargetChanged;
            m_metadataManager.ImportEnded += RefreshPanels;
            m_metadataManager.ExtractEnded += RefreshPanels;
            RefreshPanels();
        }

        void OnDisable()
        {
            m_objectManager.TargetChanged -= OnTargetChanged;
            m_metadataManager.ImportEnded -= RefreshPanels;
            m_metadataManager.ExtractEnded -= RefreshPanels;
        }

        void OnTargetChanged()
        {
            // The offset is reset so a newly selected object's list starts at its first entry.
            m_initItemId = 0;
            RefreshPanels();
        }

        void RefreshPanels()
        {
            RefreshTargetPanel();
            RefreshMetadataItems();
        }

        void RefreshTargetPanel()
        {
            var l_target = m_objectManager.CurrentTarget;
            // With no target both panels are hidden, and RefreshMetadataItems then returns early,
            // leaving row contents as they were.
            m_targetPanel.SetActive(l_target != null);
            m_targetName.text = l_target == null ? "" : l_target.name;
            m_validPanel.SetActive(l_target != null);
        }

        void RefreshMetadataItems()
        {
            if (m_objectManager.CurrentTarget == null)
            {
                return;
            }
            MetadataSet l_metadataSet = MetadataManager.GetMetadata(m_objectManager.CurrentTarget.gameObject);

            m_numItemsLabel.text = "(" + l_metadataSet.values.Count.ToString() + ")";

            // With 7 entries and offset 4, rows 0–2 show entries labelled "5. ", "6. " and "7. ",
            // and rows 3–4 are hidden.
            for (int l_itemNumber = 0; l_itemNumber < m_numItems; l_itemNumber++)
            {
                if (m_initItemId + l_itemNumber >= l_metadataSet.values.Count)
                {
                    m_items[l_itemNumber].SetActive(false);
                }
                else
                {
                    m_items[l_itemNumber].SetActive(true);
                    m_itemsId[l_itemNumber].text = (m_initItemId + l_itemNumber + 1).ToString() + ". ";
                    m_itemsKeyword[l_itemNumber].text = l_metadataSet.values[m_initItemId + l_itemNumber].keyword;
                    m_itemsValue[l_itemNumber].text = l_metadataSet.values[m_initItemId + l_itemNumber].Value;
                }
            }
        }

        public void OnSetMetadataValue(int p_id)
        {
            if (m_objectManager.CurrentTarget == null)
            {
                return;
            }

            // The entry is identified by the keyword text shown in row p_id, not by its position.
            MetadataManager.SetTargetMetadataValue(m_objectManager.CurrentTarget.gameObject, m_itemsKeyword[p_id].text, m_itemsValue[p_id].text);
            RefreshPanels();
        }

        public void OnAddMetadata()
        {
            if (m_objectManager.CurrentTarget == null)
            {
                return;
            }
            MetadataManager.AddMetadata(m_objectManager.CurrentTarget.gameObject, "", m_newKeyword.text);

            int metadatasCount = MetadataManager.GetMetadata(m_objectManager.CurrentTarget.gameObject).values.Count;
            // After adding, the view scrolls so the last entries are visible: with 8 entries and 5
            // rows the offset becomes 3, showing entries 4–8.
            if (metadatasCount > m_numItems)
            {
                m_initItemId = metadatasCount - m_numItems;
            }

            RefreshPanels();
        }

        public void OnRemoveMetadata(int p_id)
        {
            if (m_objectManager.CurrentTarget == null)
            {
                return;
            }
            // The row number is turned into an entry index by adding the scroll offset.
            MetadataManager.ClearTargetMetadata(m_objectManager.CurrentTarget.gameObject, m_initItemId + p_id);
            RefreshPanels();
        }

        public void OnClearMetadata()
        {
            if (m_objectManager.CurrentTarget == null)
            {
                return;
            }
            // The scroll offset is reset so new entries show from the first row.
            m_initItemId = 0;
            MetadataManager.ClearTargetMetadata(m_objectManager.CurrentTarget.gameObject);
            RefreshPanels();
        }

        public void OnScrollItemsUp()
        {
            if (m_objectManager.CurrentTarget == null)
            {
                return;
            }

            // Scrolling up stops at offset 0.
            if (m_initItemId > 0)
            {
                m_initItemId--;
                RefreshPanels();
            }
        }

        public void OnScrollItemsDown()
        {
            if (m_objectManager.CurrentTarget == null)
            {
                return;
            }
            int l_metadateCount = MetadataManager.GetMetadata(m_objectManager.CurrentTarget.gameObject).values.Count;
            // Scrolling down stops once the last row reaches the final entry. With 7 entries,
            // offset 2 shows 3–7 and 2+5 is not below 7. The redraw runs either way.
            if (m_initItemId + m_numItems < l_metadateCount)
            {
                m_initItemId++;
            }

            RefreshPanels();
        }
    }
}
