/*
 * Draws one activity as a toggle row with a colour swatch, a "task.activity" number and a title,
 * greyed out when its task or the activity is inactive. Start joins the row's Toggle to the
 * ToggleGroup on a parent so that only one row is on at a time. It then fills the UI and applies
 * the text colours for the current toggle state.
 */
using UnityEngine;
using UnityEngine.UI;

namespace XRTwin
{
    public class ActivityItem : MonoBehaviour
    {
        [Header("UI Elements")]
        [SerializeField] private Image m_color;
        [SerializeField] private Text m_idText;
        [SerializeField] private Text m_titleText;

        [Header("Parameters")]
        private static readonly Color ActiveColor = Color.white;

        private static readonly Color InactiveColor = Color.gray;
        public XrTwinActivity m_activity;
        public ActivityList m_activityList;

        /// <summary>
        /// Each access looks up the Toggle on this same GameObject, so a Toggle must be attached.
        /// </summary>
        public bool IsOn
        {
            get
            {
                return gameObject.GetComponent<Toggle>().isOn;
            }
            set
            {
                gameObject.GetComponent<Toggle>().isOn = value;
            }
        }

        private void Start()
        {
            ToggleGroup tggrp = gameObject.GetComponentInParent<ToggleGroup>();
            gameObject.GetComponent<Toggle>().group = tggrp;

            SetUI();
            OnToggleValueChange();
        }

        public void OnToggleValueChange()
        {
            XrTwinTask xrTwinTask = KeysComponent.FindTaskFromActivity(m_activity);
            Toggle toggle = gameObject.GetComponent<Toggle>();

            if (toggle.isOn)
            {
                m_idText.color = toggle.colors.selectedColor;
                m_titleText.color = toggle.colors.selectedColor;
                // The selected row is made non-interactable, so clicking it again cannot switch it
                // off.
                toggle.interactable = false;
            }
            else
            {
                // Grey applies only when a task is found and either the activity or its task is
                // inactive. An activity without a task is shown white.
                m_idText.color = (xrTwinTask != null && (!m_activity.m_active || !xrTwinTask.m_active)) ? InactiveColor : ActiveColor;
                m_titleText.color = (xrTwinTask != null && (!m_activity.m_active || !xrTwinTask.m_active)) ? InactiveColor : ActiveColor;
                toggle.interactable = true;
            }
        }

        public void SetUI()
        {
            XrTwinTask xrTwinTask = KeysComponent.FindTaskFromActivity(m_activity);

            // Without a task the first number falls back to 0 + 1.
            int taskIndex = xrTwinTask != null ? xrTwinTask.m_index : 0;

            m_color.color = (xrTwinTask != null && (!m_activity.m_active || !xrTwinTask.m_active)) ? InactiveColor : m_activity.m_backgroundColor;
            // Both indexes are zero-based, so task index 2 with activity index 0 shows as "3.1".
            m_idText.text = $"{taskIndex + 1}.{m_activity.m_index + 1}";
            m_titleText.text = m_activity.m_title;
        }
    }
}
