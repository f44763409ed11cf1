/*
 * Grid cell for one replay: it shows duration, date and description, and offers watch and delete
 * actions. SetItemData fills the widgets and keeps the row, which the description edit, watch and
 * delete handlers then use. A finished description edit is written back into the replay's
 * metadata. Watching stores the replay's path on the project manager before running the load
 * command, and deleting asks for confirmation in a dialog first.
 */
using UnityEngine;
using TMPro;
using GARTATRO.RuntimeEditor;
using System.Linq;
using UnityEngine.UI;
using GARTATRO.XRSuite.UI;

namespace XRTwin
{
    public class ReplayItem : GridViewItem<ReplayItemData>
    {
        #region ATTRIBUTES

        [SerializeField]
        private XRApplication m_application;

        [SerializeField]
        private XRTwinProjectManager m_project;

        [SerializeField]
        private Image m_previewImage;

        [SerializeField]
        private TextMeshProUGUI m_date;

        [SerializeField]
        private TextMeshProUGUI m_duration;

        [SerializeField]
        private TMP_InputField m_description;

        [SerializeField]
        private Button m_delete;

        [SerializeField]
        private XRButton m_watchButton;

        [SerializeField]
        private XRButton m_warningWatchButton;

        [SerializeField]
        private RectTransform m_backGround;

        private ReplayItemData m_replayItem;
        #endregion

        #region METHODS

        public override void Init(ReplayItemData p_item)
        {
            base.Init(p_item);
            // The description is saved once editing ends, not on each keystroke.
            m_description.onEndEdit.AddListener(UpdateMetaDescription);
            // Rebuilds the background layout at once so its size is right before the first frame
            // is drawn.
            LayoutRebuilder.ForceRebuildLayoutImmediate(m_backGround);
            m_watchButton.onClick.AddListener(LoadReplay);
        }

        public override void SetItemData(ReplayItemData p_itemData)
        {
            base.SetItemData(p_itemData);
            m_duration.text = p_itemData.duration;
            m_date.text = p_itemData.modifyDate;
            m_description.text = p_itemData.description;
            // Exactly one of the two buttons is shown: the plain watch button for compatible
            // replays and the warning one otherwise.
            m_watchButton.gameObject.SetActive(p_itemData.compatibility);
            m_warningWatchButton.gameObject.SetActive(!p_itemData.compatibility);
            // Kept for the edit and load handlers, which read its path.
            m_replayItem = p_itemData;
        }

        /// <summary>
        /// Nothing is deleted unless the user accepts the warning dialog.
        /// </summary>
        public void DeleteReplay()
        {
            Dialog deleteDialog = m_application.WindowManager.CreateDialogWindow("destructive-big");
            deleteDialog.HeaderText = "Delete replay";
            WarningDialog warningDialog = deleteDialog.GetDialogContent<WarningDialog>().FirstOrDefault();
            warningDialog.Init(m_application.IconLibrary.FetchDialog("error_delete").icon, "Delete", "Cancel", "Are you sure you want to delete this replay ?", "This action is irreversible and you will no longer be able to use this item.");
            warningDialog.Accepted += content =>
            {
                // Delete removes the file and raises the row's Deleted event; the refresh command
                // then runs after it.
                m_item.Delete();
                m_application.OnExecuteCommand("refreshselecteditem");
            };

        }

        /// <summary>
        /// Only the watch button's listeners are removed; those added to the description field
        /// stay.
        /// </summary>
        private void OnDestroy()
        {
            m_watchButton.onClick.RemoveAllListeners();
        }

        /// <summary>
        /// Reads the metadata again and writes it back with only the description changed; if the
        /// read fails the edit is not saved.
        /// </summary>
        private void UpdateMetaDescription(string p_text)
        {
            if (m_project.ReadReplayMeta(m_replayItem.path, out var meta))
            {
                meta.description = p_text;
                m_project.WriteElementRecordMeta(m_replayItem.path, meta);
            }
        }

        private void LoadReplay()
        {
            // Must be set before the command runs, since the load reads the selected replay from
            // the project manager.
            m_project.SelectedReplay = m_replayItem.path;
            m_application.OnExecuteCommand("loadreplay");
        }
        #endregion
    }
}
