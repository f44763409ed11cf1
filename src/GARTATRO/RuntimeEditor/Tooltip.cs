using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace GARTATRO.RuntimeEditor
{
    /// <summary>
    /// A text shown beside a control while the pointer is over it; a disabled tooltip, or one without
    /// text, shows nothing.
    /// </summary>
    public class Tooltip : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private GameObject m_panel;
        [SerializeField] private TMP_Text m_text;

        private string m_value = string.Empty;

        public string Text
        {
            get => m_value;
            set
            {
                m_value = value ?? string.Empty;
                if (m_text != null) m_text.text = m_value;
            }
        }

        public void OnPointerEnter(PointerEventData p_eventData)
        {
            if (m_panel != null) m_panel.SetActive(enabled && m_value.Length > 0);
        }

        public void OnPointerExit(PointerEventData p_eventData)
        {
            if (m_panel != null) m_panel.SetActive(false);
        }

        private void OnDisable()
        {
            if (m_panel != null) m_panel.SetActive(false);
        }
    }
}
