using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace XRTwin.UI
{
    /// <summary>
    /// The marker that follows the pointer while hierarchy items are dragged: the first item's
    /// label and icon, and the message telling why a drop would be refused.
    /// </summary>
    public class DragMarker : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI m_label;
        [SerializeField] private Image m_icon;
        [SerializeField] private TextMeshProUGUI m_message;

        private string m_labelText = string.Empty;
        private Sprite m_iconSprite;
        private string m_messageText = string.Empty;

        public string Label
        {
            get => m_labelText;
            set { m_labelText = value ?? string.Empty; if (m_label != null) m_label.text = m_labelText; }
        }

        public Sprite Icon
        {
            get => m_iconSprite;
            set { m_iconSprite = value; if (m_icon != null) m_icon.sprite = value; }
        }

        /// <summary>
        /// Shown only when not empty.
        /// </summary>
        public string Message
        {
            get => m_messageText;
            set
            {
                m_messageText = value ?? string.Empty;
                if (m_message != null)
                {
                    m_message.text = m_messageText;
                    m_message.gameObject.SetActive(m_messageText.Length > 0);
                }
            }
        }

        public void SetEnabled(bool p_enabled)
        {
            gameObject.SetActive(p_enabled);
        }

        public void ClearMessage()
        {
            Message = string.Empty;
        }
    }
}
