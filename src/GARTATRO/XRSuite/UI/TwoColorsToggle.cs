/*
 * A Toggle that colours two lists of graphics: the first list uses the Selectable colour block,
 * and the second uses its own serialized colours for normal, highlighted, pressed and selected.
 * m_selected follows isOn through a listener added in Awake, and the pointer handlers pick colours
 * from it. Toggling itself still goes through Toggle's click handling, which is not overridden.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
namespace GARTATRO.XRSuite.UI {
    public class TwoColorsToggle : Toggle {
        [SerializeField]
        private Image m_leftIcon;
        [SerializeField]
        private Image m_rightIcon;
        [SerializeField]
        private TextMeshProUGUI m_text;
        [SerializeField]
        private List<MaskableGraphic> m_firstColorObjects;
        [SerializeField]
        private List<MaskableGraphic> m_secondColorObjects;
        [SerializeField]
        private Color m_normalColor2 = Color.white;
        [SerializeField]
        private Color m_highlightedColor2 = Color.black;
        [SerializeField]
        private Color m_pressedColor2 = Color.black;
        [SerializeField]
        private Color m_selectedColor2 = Color.black;
        [SerializeField] 
        private UnityEvent m_onPointerEnterEvent = null;
        [SerializeField] 
        private UnityEvent m_onPointerExitEvent = null;
        private bool m_selected;
        protected override void Awake() {
            base.Awake();
            onValueChanged.AddListener(ApplySelection);
            // Applies the starting state at once, so colours match isOn before any change.
            m_selected = isOn;
            ApplySelection(m_selected);
        }
        public override void OnPointerEnter(PointerEventData p_eventData) {
            if (!m_selected) {
                ApplyColors(colors.highlightedColor, m_highlightedColor2);
            }
            m_onPointerEnterEvent?.Invoke();
        }
        public override void OnPointerExit(PointerEventData p_eventData) {
            // Exit restores normal colours and raises the exit event only when unselected. A
            // selected toggle gets its selected colours back, which undoes a press.
            if (!m_selected) {
                ApplyColors(colors.normalColor, m_normalColor2);
                m_onPointerExitEvent?.Invoke(); 
            }
            else {
                ApplySelection(m_selected);
            }
        }
        public override void OnPointerDown(PointerEventData p_eventData) {
            // Pressed colours apply whether or not the toggle is selected.
            ApplyColors(colors.pressedColor, m_pressedColor2);
        }
        private void ApplySelection(bool p_value) {
            m_selected = p_value;
            if (p_value) {
                ApplyColors(colors.selectedColor, m_selectedColor2);
            }
            else {
                ApplyColors(colors.normalColor, m_normalColor2);
                // Turning off also raises the pointer-exit event, including the call from Awake
                // when the toggle starts off.
                m_onPointerExitEvent?.Invoke();
            }
        }
        private void ApplyColors(Color p_firstColor, Color p_secondColor) {
            // The second list is painted first, so a graphic in both lists ends up with the first
            // colour.
            foreach (MaskableGraphic l_graphic in m_secondColorObjects) {
                l_graphic.color = p_secondColor;
            }
            foreach (MaskableGraphic l_graphic in m_firstColorObjects) {
                l_graphic.color = p_firstColor;
            }
        }
        public void SetLeftIcon(Sprite p_sprite) {
            m_leftIcon.sprite = p_sprite;
        }
        public void SetRightIcon(Sprite p_sprite) {
            // A null sprite hides the right icon instead of assigning it.
            if (p_sprite == null) {
                m_rightIcon.enabled = false;
                return;
            }
            m_rightIcon.enabled = true;
            m_rightIcon.sprite = p_sprite;
        }
        public void SetText(string p_text) {
            m_text.text = p_text;
        }
    }
}
