/*
 * Drives the visuals of one tree row: a background image shared by selection and hover highlight,
 * an icon, a text label and an input field used for renaming. Selection state is tracked so that
 * HideHighlight falls back to the selection look instead of clearing it. EndEdit commits a
 * non-empty rename to the label and raises ItemUpdated. Control is what the tree item clears and
 * resets around rebuilding its indent spacers.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GARTATRO.RuntimeEditor
{
    [Serializable]
    public class TreeViewItemDelegate : IItemDelegate
    {
        [SerializeField] protected Image m_background;
        /// <summary>
        /// Image to represent the icon of the item
        /// </summary>
        [SerializeField] protected Image m_icon;
        /// <summary>
        /// Label to show the name of the item
        /// </summary>
        [SerializeField] protected TextMeshProUGUI m_label;
        /// <summary>
        /// Input to allow rename of the item
        /// </summary>
        [SerializeField] protected TMP_InputField m_input;
        /// <summary>
        /// UIControl slot for draggable label
        /// </summary>
        [SerializeField] protected UIControl m_control;

        protected bool m_isSelected;
        /// <summary>
        /// Kept so HideHighlight can restore the selection color after SetHighlightColor has
        /// recolored the shared background. It starts as black.
        /// </summary>
        private Color m_selectedColor;

        public event Action<IItemDelegate> ItemUpdated;

        /// <summary>
        /// Default constructor
        /// </summary>
        public TreeViewItemDelegate()
        {
            m_isSelected = false;
            m_selectedColor = Color.black;
        }

        public UIControl Control
        {
            get { return m_control; }
        }

        public string GetLabel()
        {
            return m_label.text;
        }

        public void SetLabel(string p_value)
        {
            m_label.text = p_value;
        } 

        public Sprite GetIcon()
        {
            return m_icon.sprite;
        }

        public void SetIcon(Sprite p_value)
        {
            m_icon.sprite = p_value;
        }

        public virtual void ShowSelection()
        {
            m_isSelected = true;
            m_background.enabled = true;
        }

        public virtual void HideSelection()
        {
            m_isSelected = false;
            m_background.enabled = false;
        }

        public void SetSelectionColor(Color p_color)
        {
            m_selectedColor = p_color;
            m_background.color = p_color;
        }

        public void ShowHighlight()
        {
            m_background.enabled = true;
        }

        public void HideHighlight()
        {
            // Leaving the highlight keeps the background only when the row is selected, and then
            // repaints it in the selection color.
            m_background.enabled = m_isSelected;
            if (m_isSelected)
            {
                m_background.color = m_selectedColor;
            }
        }

        public void SetHighlightColor(Color p_color)
        {
            m_background.color = p_color;
        }

        public void BeginEdit()
        {
            // Editing starts from the current label text and focuses the input.
            m_input.text = GetLabel();
            m_input.ActivateInputField();
            m_input.Select();
        }

        public void EndEdit()
        {
            // An empty entry is rejected: the input is reset to the label and no ItemUpdated is
            // raised.
            if (!string.IsNullOrEmpty(m_input.text))
            {
                SetLabel(m_input.text);
                OnItemUpdated();
            }
            else
            {
                m_input.text = GetLabel();
            }

            // Focus is released after editing, but not while the event system is already in the
            // middle of changing selection.
            if (EventSystem.current != null && !EventSystem.current.alreadySelecting)
            {
                EventSystem.current.SetSelectedGameObject(null);
            }
        }

        protected virtual void OnItemUpdated()
        {
            ItemUpdated?.Invoke(this);
        }
    }
}
