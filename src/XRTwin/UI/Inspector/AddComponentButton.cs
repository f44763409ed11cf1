using System;
using GARTATRO.XRSuite.UI;
using TMPro;
using UnityEngine;

namespace XRTwin.UI.Inspector
{
    /// <summary>
    /// The inspector's button that adds the feature the selection can take: its label, icon and
    /// action, and, when the licence refuses it, a restricted look with the reason as its hint.
    /// </summary>
    public class AddComponentButton : MonoBehaviour
    {
        [SerializeField] private XRButton m_button;
        [SerializeField] private TextMeshProUGUI m_hint;

        private Action m_action;

        public bool IsRestricted { get; private set; }

        private void Awake()
        {
            if (m_button != null) m_button.onClick.AddListener(OnClick);
        }

        private void OnDestroy()
        {
            if (m_button != null) m_button.onClick.RemoveListener(OnClick);
        }

        public void ConfigureButton(string p_label, Sprite p_icon, Action p_action)
        {
            m_action = p_action;
            if (m_button != null)
            {
                m_button.Text = p_label;
                m_button.SetLeftIcon = p_icon;
            }
        }

        /// <summary>
        /// An enabled button runs its action; a restricted one shows p_hint and does nothing.
        /// </summary>
        public void SetRestrictedMode(bool p_enabled, string p_hint)
        {
            IsRestricted = !p_enabled;
            if (m_button != null) m_button.SetInteractable(p_enabled);
            if (m_hint != null)
            {
                m_hint.text = p_hint ?? string.Empty;
                m_hint.gameObject.SetActive(!p_enabled && !string.IsNullOrEmpty(p_hint));
            }
        }

        private void OnClick()
        {
            if (!IsRestricted) m_action?.Invoke();
        }
    }
}
