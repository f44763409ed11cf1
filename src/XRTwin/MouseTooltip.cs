/*
 * Shows a text that sits at the pointer plus m_offset while its object is active. A null Text
 * becomes empty.
 */
using TMPro;
using UnityEngine;

namespace XRTwin
{
    /// <summary>
    /// A text that follows the mouse pointer while it is shown, beside the tool cursor.
    /// </summary>
    public class MouseTooltip : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI m_text;
        [SerializeField] private Vector2 m_offset = new Vector2(16, -16);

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

        public void ShowToolTip()
        {
            gameObject.SetActive(true);
            // Positions it at once, so it doesn't appear at its previous spot for a frame.
            Update();
        }

        public void HideToolTip()
        {
            gameObject.SetActive(false);
        }

        private void Update()
        {
            // Screen coordinates have y up, so the default offset puts the text 16 pixels right of
            // and below the pointer.
            transform.position = (Vector2)Input.mousePosition + m_offset;
        }
    }
}
