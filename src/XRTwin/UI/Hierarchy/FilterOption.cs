/*
 * Holds a filter option's icon, label and checkbox and exposes them as properties, so OptionPanel
 * can fill them in and listen to the checkbox.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace XRTwin.UI.Hierarchy
{
    public class FilterOption : MonoBehaviour
    {
        [SerializeField]
        private Image m_icon = null;
        [SerializeField]
        private TextMeshProUGUI m_label = null;
        [SerializeField]
        private Toggle m_checkbox = null;

        public Sprite Icon { get => m_icon.sprite; set => m_icon.sprite = value; }
        public string Label { get => m_label.text; set => m_label.text = value; }
        public Toggle Checkbox => m_checkbox;
    }
}
