/*
 * Renders the extra parts of an entity row: a state icon and a change button that share one slot,
 * and a group background whose colour and left extent follow grouping, selection and enabled
 * state. InitChangeButton records whether the button has a callback, and EnableStateIcon and
 * DisableStateIcon swap the button in or out only when it does. Selection changes and IsEnabled
 * repaint the background, while IsGrouped and IsParentGroup only store their flag, so callers set
 * them before the next repaint.
 */
using GARTATRO.RuntimeEditor;
using GARTATRO.XRSuite.UI;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace XRTwin.UI
{
    /// <summary>
    /// An entity item delegate, with a specific change button and a state icon.
    /// </summary>
    [Serializable]
    public class EntityItemDelegate : TreeViewItemDelegate
    {
        [SerializeField]
        protected Image m_stateIcon;
        [SerializeField]
        protected XRButton m_change;
        [SerializeField]
        protected Image m_grpBackground;
        [SerializeField]
        protected UIStateColor m_grpSelectionColor;
        /// <summary>
        /// Unselected background colours for the parent and the children of a group; both default
        /// to cyan.
        /// </summary>
        [SerializeField]
        protected Color m_grpParentNormalColor = Color.cyan;
        [SerializeField]
        protected Color m_grpChildrenNormalColor = Color.cyan;

       /// <summary>
       /// Subtracted from the indent so the group background stops this far short of the full
       /// indent on its left side.
       /// </summary>
       private const int LEFT_MARRGIN_GRP = 12;
        public bool IsGrouped
        {
            get
            {
                return m_isGrouped;
            }
            set
            {
                m_isGrouped = value;
            }
        }

       public bool IsParentGroup
        {
            get
            {
                return m_isParentGrouped;
            }
            set
            {
                m_isParentGrouped = value;
            }
        }

        public bool IsEnabled
        {
            get
            {
                return m_isEnabled;
            }
            set
            {
                m_isEnabled = value;
                // Repaints at once with the stored selection flag, since the selected colour
                // depends on the enabled state.
                RefreshGrpBackgroundColor(m_isSelected);
            }
        }

        private bool m_isParentGrouped;
        private bool m_isGrouped;
        private bool m_isEnabled;
        private bool m_canUseChange;
        private bool m_useIndentation;

        /// <summary>
        /// Called when using indentation has changed.
        /// </summary>
        public Action<bool> UseIndentChanged;

        /// <summary>
        /// Indicates whether the item can be indented or not.
        /// </summary>
        public bool UseIndentation
        {
            get
            {
                return m_useIndentation;
            }
            set
            {
                // Listeners are told only on an actual change, so setting the same value again
                // doesn't re-indent rows.
                if (m_useIndentation != value)
                {
                    m_useIndentation = value;
                    UseIndentChanged?.Invoke(m_useIndentation);
                }
            }
        }

        /// <summary>
        /// Gets the state icon.
        /// </summary>
        /// <returns>The state icon Sprite.</returns>
        public Sprite GetStateIcon()
        {
            return m_stateIcon.sprite;
        }

      
        /// <summary>
        /// Set up the change/hide button.
        /// </summary>
        /// <param name="p_callback">The callback on click.</param>
        /// <param name="p_show">Whether or not to show the button.</param>
        /// <param name="p_tooltip">The button's tooltip, optional.</param>
        public void InitChangeButton(Action p_callback, bool p_show, string p_tooltip = null)
        {
            // Cleared first so repeated calls replace, rather than add to, the click callback.
            m_change.onClick.RemoveAllListeners();
            if (p_show)
            {
                m_change.gameObject.SetActive(true);
                // A shown button with no callback stays visible but non-interactive, and the state
                // icon methods leave it alone.
                m_canUseChange = p_callback != null;
                m_change.SetInteractable(p_callback != null);
                if (p_callback != null)
                {
                    m_change.onClick.AddListener(() => { p_callback(); });
                }
                Tooltip t_tooltip = m_change.GetComponent<Tooltip>();
                // A null or empty tooltip disables the Tooltip component instead of showing blank
                // text.
                t_tooltip.enabled = !string.IsNullOrEmpty(p_tooltip);
                if (t_tooltip.enabled)
                {
                    t_tooltip.Text = p_tooltip;
                }
            }
            else
            {
                // With the flag false, DisableStateIcon won't bring the hidden button back.
                m_canUseChange = false;
                m_change.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Sets the state icon.
        /// </summary>
        /// <param name="p_value">The new icon sprite.</param>
        public void SetStateIcon(Sprite p_value)
        {
            m_stateIcon.sprite = p_value;
        }

        /// <summary>
        /// Shows the state icon.
        /// </summary>
        public void EnableStateIcon()
        {
            m_stateIcon.gameObject.SetActive(true);
            // The button is hidden only if InitChangeButton gave it a callback; otherwise its
            // visibility is left as it was.
            if (m_canUseChange)
            {
                m_change.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Hides the state icon.
        /// </summary>
        public void DisableStateIcon()
        {
            m_stateIcon.gameObject.SetActive(false);
            if (m_canUseChange)
            {
                m_change.gameObject.SetActive(true);
            }
        }

        public override void ShowSelection()
        {
            base.ShowSelection();
            RefreshGrpBackgroundColor(true);
        }

        public override void HideSelection()
        {
            base.HideSelection();
            RefreshGrpBackgroundColor(false);
        }

        /// <summary>
        /// Ungrouped rows get white. For a grouped or parent row: selected and enabled uses the
        /// selection colour's Normal state, selected and disabled its Pressed state, and unselected
        /// uses the parent or children colour, the parent colour winning when both flags are set.
        /// </summary>
        public void RefreshGrpBackgroundColor(bool p_isSelected)
        {
            Color t_finalColor = Color.white;
            if (IsGrouped || IsParentGroup)
            {
                if (p_isSelected)
                {
                    t_finalColor = IsEnabled ? m_grpSelectionColor.GetColor(State.Normal) : m_grpSelectionColor.GetColor(State.Pressed);
                }
                else
                {
                    t_finalColor = IsParentGroup ? m_grpParentNormalColor : m_grpChildrenNormalColor;
                }
            }
            m_grpBackground.color = t_finalColor;
        }

        public void ShowGrpBackground()
        {
            m_grpBackground.gameObject.SetActive(true);
        }

        public void HideGrpBackground()
        {
            m_grpBackground.gameObject.SetActive(false);
        }

        public void RefreshGrpBackgroundSize(float p_indent)
        {
            m_grpBackground.rectTransform.offsetMax = new Vector2(0, 0);
            // The top-right corner sits on the anchors and the bottom-left moves left by the
            // indent minus the margin; an indent of 40 gives an x offset of -28.
            m_grpBackground.rectTransform.offsetMin = new Vector2(-p_indent + LEFT_MARRGIN_GRP, 0);
        }
    }
}
