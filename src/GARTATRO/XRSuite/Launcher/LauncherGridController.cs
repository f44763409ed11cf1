/*
 * Sets up the launcher's grid with an empty LauncherItemData model, and a detail panel that
 * mirrors one item's name, author, description and tags in four input fields. Setting data or
 * refreshing copies the item into the fields, and whether the fields are editable follows the base
 * class's m_isEditable. A subclass calls SubscribeInputFieldsEndEdit so that finished edits are
 * written back into the item, and UnsubscribeInputFieldsEndEdit to stop that.
 */
using GARTATRO.RuntimeEditor;
using TMPro;
using UnityEngine;

namespace GARTATRO.XRSuite.Launcher
{
    /// <summary>The grid of the launcher: one item per project of its model.</summary>
    public class LauncherGridController : BaseGridViewController<LauncherItemData>
    {
        protected override void Awake()
        {
            base.Awake();
            // Assigned after the base Awake, so each grid starts with a fresh, empty model.
            Model = new BaseGridItemModel<LauncherItemData>();
        }
    }

    /// <summary>
    /// The detail panel of the selected launcher item: its name, author, description and tags, which
    /// can be typed in while the panel is editable; each field's end of edit goes to its On*Edit.
    /// </summary>
    public class LauncherItemInfo : ItemInfoController<LauncherItemData>
    {
        [SerializeField] protected TMP_InputField m_nameField;
        [SerializeField] protected TMP_InputField m_authorField;
        [SerializeField] protected TMP_InputField m_descriptionField;
        [SerializeField] protected TMP_InputField m_tagsField;

        public override void SetItemData(LauncherItemData p_itemData, bool p_setEditable)
        {
            base.SetItemData(p_itemData, p_setEditable);
            ShowItemData();
        }

        public override void SetEditable(bool p_editable)
        {
            base.SetEditable(p_editable);
            // Reads m_isEditable as the base call left it, rather than p_editable.
            foreach (TMP_InputField field in Fields())
                if (field != null) field.interactable = m_isEditable;
        }

        public override void RefreshView()
        {
            base.RefreshView();
            ShowItemData();
        }

        private void ShowItemData()
        {
            // Without an item, the fields keep whatever text they showed before.
            if (m_itemData == null) return;
            SetText(m_nameField, m_itemData.Name);
            SetText(m_authorField, m_itemData.Author);
            SetText(m_descriptionField, m_itemData.Description);
            SetText(m_tagsField, m_itemData.Tags);
        }

        /// <summary>
        /// UnityEvent keeps duplicate listeners, so subscribing twice without unsubscribing makes
        /// each end of edit apply twice.
        /// </summary>
        protected void SubscribeInputFieldsEndEdit()
        {
            m_nameField?.onEndEdit.AddListener(OnNameEdit);
            m_authorField?.onEndEdit.AddListener(OnAuthorEdit);
            m_descriptionField?.onEndEdit.AddListener(OnDescriptionEdit);
            m_tagsField?.onEndEdit.AddListener(OnTagsTextEdit);
        }

        protected void UnsubscribeInputFieldsEndEdit()
        {
            m_nameField?.onEndEdit.RemoveListener(OnNameEdit);
            m_authorField?.onEndEdit.RemoveListener(OnAuthorEdit);
            m_descriptionField?.onEndEdit.RemoveListener(OnDescriptionEdit);
            m_tagsField?.onEndEdit.RemoveListener(OnTagsTextEdit);
        }

        /// <summary>
        /// Each handler writes the field's final text straight into m_itemData, and does nothing
        /// while no item is set.
        /// </summary>
        protected virtual void OnNameEdit(string p_newName) { if (m_itemData != null) m_itemData.Name = p_newName; }
        protected virtual void OnAuthorEdit(string p_newAuthor) { if (m_itemData != null) m_itemData.Author = p_newAuthor; }
        protected virtual void OnDescriptionEdit(string p_newDescription) { if (m_itemData != null) m_itemData.Description = p_newDescription; }
        protected virtual void OnTagsTextEdit(string p_newTags) { if (m_itemData != null) m_itemData.Tags = p_newTags; }

        private TMP_InputField[] Fields() => new[] { m_nameField, m_authorField, m_descriptionField, m_tagsField };

        private static void SetText(TMP_InputField p_field, string p_text)
        {
            // A null value becomes an empty string, and the text is set without raising the
            // field's change event.
            if (p_field != null) p_field.SetTextWithoutNotify(p_text ?? string.Empty);
        }
    }
}
