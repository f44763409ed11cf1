/*
 * Builds a scrolling list of ActivityItem rows, one per entry in m_activities, under
 * m_scrollContent. ResetContent destroys the rows and regenerates them, while UpdateContent only
 * refreshes their visuals. CheckAt selects one row through the content's ToggleGroup and remembers
 * its activity, so rows generated later come back selected.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace XRTwin
{
    public class ActivityList : MonoBehaviour
    {
        [Header("UI Elements")]
        public ScrollRect m_scrollView;

        public GameObject m_scrollContent;

        public ActivityItem m_item;

        [Header("Parameters")]
        public List<XrTwinActivity> m_activities;

        public XrTwinActivity m_selectedActivity = null;

        private void Start()
        {
            ResetContent();
        }

        private void GenerateList()
        {
            foreach (XrTwinActivity activity in m_activities)
            {
                GenerateItem(activity);
            }
        }

        private void GenerateItem(XrTwinActivity p_activity)
        {
            // The prefab is cloned under the content with worldPositionStays false. The
            // back-reference and activity must be set before SetUI reads them.
            ActivityItem item = Instantiate(m_item, m_scrollContent.transform, false);
            item.m_activityList = this;
            item.m_activity = p_activity;
            item.SetUI();

            if (m_selectedActivity != null)
            {
                // Rows are matched by guid rather than by reference, so a regenerated activity
                // object still restores the selection.
                item.IsOn = item.m_activity.m_guid == m_selectedActivity.m_guid;
            }
        }

        public void UpdateContent()
        {
            m_scrollContent.GetComponentsInChildren<ActivityItem>().ToList().ForEach(p_a => p_a.SetUI());
        }

        public void ResetContent()
        {
            // Unity's Destroy takes effect at the end of the frame, so the old rows still exist
            // while the new ones are generated.
            m_scrollContent.GetComponentsInChildren<ActivityItem>().ToList().ForEach(p_i => Destroy(p_i.gameObject));
            GenerateList();
        }

        public void CheckAt(XrTwinActivity p_activity)
        {
            ToggleGroup togglegrp = m_scrollContent.GetComponent<ToggleGroup>();
            // Clears the current selection, sending value-change notifications, before the
            // matching row is switched on.
            togglegrp.SetAllTogglesOff(true);

            List<ActivityItem> items = togglegrp.GetComponentsInChildren<ActivityItem>().ToList();
            // Precondition: a row with this activity's guid must exist under the content.
            ActivityItem selected = items.Find(p_i => p_i.m_activity.m_guid == p_activity.m_guid);
            selected.IsOn = true;
            m_selectedActivity = p_activity;
        }
    }
}
