/*
 * Shows a rated or unrated state by activating the check or uncheck object and setting the label
 * from m_isOn. It refreshes every frame, so changes to the public flag appear without further
 * calls.
 */
using UnityEngine;
using UnityEngine.UI;

namespace XRTwin
{
    public class StatusToggle : MonoBehaviour
    {
        [Header("UI Elements")]
        [SerializeField] private Text m_label;

        [SerializeField] private GameObject m_check;
        [SerializeField] private GameObject m_uncheck;

        [Header("Parameters")]
        public bool m_isOn = false;

        private string m_checkLabel;
        private string m_uncheckLabel;

        private void Start()
        {
            // The labels are assigned only in Start, so a SetUI call made before Start writes null
            // text.
            m_checkLabel = "rated";
            m_uncheckLabel = "Unrated";

            SetUI();
        }

        private void Update()
        {
            SetUI();
        }

        public void SetUI()
        {
            m_check.SetActive(m_isOn);
            m_uncheck.SetActive(!m_isOn);

            if (m_isOn)
            {
                m_label.text = m_checkLabel;
            }
            else
            {
                m_label.text = m_uncheckLabel;
            }
        }
    }
}
