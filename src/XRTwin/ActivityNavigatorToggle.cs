/*
 * Every frame, tints a label and an optional image with the toggle's normal colour while it is on,
 * and with its disabled colour while it is off.
 */
using UnityEngine;
using UnityEngine.UI;

namespace XRTwin
{
    public class ActivityNavigatorToggle : MonoBehaviour
    {
        [SerializeField] private Toggle m_toggle;

        [SerializeField] private Text m_text;
        [SerializeField] private Image m_image;

        private void Update()
        {
            if (m_toggle.isOn)
            {
                m_text.color = m_toggle.colors.normalColor;
                // The image is optional, but the toggle and the text must be assigned.
                if (m_image != null)
                {
                    m_image.color = m_toggle.colors.normalColor;
                }
            }
            else
            {
                m_text.color = m_toggle.colors.disabledColor;
                if (m_image != null)
                {
                    m_image.color = m_toggle.colors.disabledColor;
                }
            }
        }
    }
}
