/*
 * A UIButton with a text label and optional left and right icons chosen by Style. Setting Icon
 * shows or hides each icon by activating its parent object. OnValidate reapplies the serialized
 * style and label flag so inspector edits take effect in the editor.
 */
using GARTATRO.RuntimeEditor;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
namespace GARTATRO.XRSuite.UI {
    public class XRButton : UIButton {
        [SerializeField]
        private TextMeshProUGUI m_label;
        [SerializeField]
        private Style m_icon;
        [SerializeField]
        private bool m_hideLabel;
        [SerializeField]
        private Image m_iconLeft;
        [SerializeField]
        private Image m_iconRight;
        [SerializeField]
        private UIControl m_control = null;
        /// <summary>
        /// Write-only setters that replace the icon sprites; whether an icon is visible still comes
        /// from Icon.
        /// </summary>
        public Sprite SetLeftIcon { set => m_iconLeft.sprite = value; }
        public Sprite SetRightIcon { set => m_iconRight.sprite = value; }

        public string Text { get => m_label.text; set => m_label.text = value; }
        public Style Icon { get => m_icon; set {
                m_icon = value;
                switch (m_icon){
                    case Style.NO_ICON:
                        SetIconVisibility(m_iconLeft, false);
                        SetIconVisibility(m_iconRight, false);
                        break;
                    case Style.LEFT_ICON:
                        SetIconVisibility(m_iconLeft, true);
                        SetIconVisibility(m_iconRight, false);
                        break;
                    case Style.RIGHT_ICON:
                        SetIconVisibility(m_iconLeft, false);
                        SetIconVisibility(m_iconRight, true);
                        break;
                    case Style.BOTH_ICONS:
                        SetIconVisibility(m_iconLeft, true);
                        SetIconVisibility(m_iconRight, true);
                        break;
                    // Values outside the four Style members, such as from a cast, throw.
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        protected override void OnValidate() {
            base.OnValidate();
            // Running the Icon setter applies m_icon's visibility; the label is hidden when
            // m_hideLabel is set.
            Icon = m_icon;
            SetLabelVisibility(m_label, !m_hideLabel);
        }
        public override void OnPointerDown(PointerEventData p_eventData) {
            base.OnPointerDown(p_eventData);
        }
        private void SetIconVisibility(Image p_icon, bool p_value){
            // Does nothing when the image is unassigned or has no parent, since the parent object
            // is what gets toggled.
            if (p_icon == null || p_icon.transform.parent == null) return;
            p_icon.transform.parent.gameObject.SetActive(p_value);
        }
        private void SetLabelVisibility(TMP_Text p_label, bool p_value) {
            if (p_label == null) return;
            p_label.gameObject.SetActive(p_value);
        }

        /// <summary>
        /// Forwards to m_control instead of the base implementation. m_control defaults to null, so
        /// it must be assigned in the inspector.
        /// </summary>
        public override void SetInteractable(bool p_interactable){
            m_control.SetState(p_interactable);
        }
        public enum Style {
            NO_ICON,
            LEFT_ICON,
            RIGHT_ICON,
            BOTH_ICONS
        }
    }
}
