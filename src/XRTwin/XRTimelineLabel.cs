/*
 * Keeps one TimelineLabel per timeline activity inside a scroll view and lays out each label as a
 * bar whose x position and width come from the activity's origin time and duration. UpdateLabels
 * is the entry point: it matches the label count to the activities, rewrites text and edit
 * listeners only when that count changed, copies timing on every call, then places the bars.
 * Edited label text is sent back to the RecordToTimeline passed in with the activities.
 */
using System.Collections.Generic;
using System.Linq;
using Battlehub.RTCommon;
using GARTATRO.RuntimeEditor;
using GARTATRO.XRSuite.UI;
using UnityEngine;
using UnityEngine.UI;

namespace XRTwin
{
    public class XRTimelineLabel : MonoBehaviour
    {
        [SerializeField]
        private ScrollRect m_scrollRect;
        [SerializeField]
        private TimelineLabel m_timelineLabel;

        /// <summary>
        /// Labels in activity order; index i shows activity i.
        /// </summary>
        private List<TimelineLabel> m_textList;
        private RectTransform m_viewTransform;


        private void Awake()
        {
            m_textList = new();
            // The height of the scroll rect's transform sets the labels' vertical offset in
            // PlaceLabels.
            m_viewTransform = m_scrollRect.GetComponent<RectTransform>();
        }

        public void UpdateLabels(IEnumerable<TimelineActivity> p_activities, RecordToTimeline p_recordToTimeline)
        {
            // Materializes the sequence once unless it is already an array, so it is not
            // enumerated several times.
            var l_activities = p_activities as TimelineActivity[] ?? p_activities.ToArray();

            // Text and edit listeners are rewritten only when the label count changed, so
            // an unchanged count keeps the existing fields.
            if (TrimOrCreateLabels(l_activities))
            {
                RedistributeFields(l_activities, p_recordToTimeline);
            }

            // Timing follows the activities on every update, since zooming or scrolling moves them.
            for (int i = 0; i < l_activities.Length; ++i)
            {
                m_textList[i].m_Start = l_activities[i].OriginTime;
                m_textList[i].m_Duration = l_activities[i].Duration;
            }

            PlaceLabels();
        }

        private bool TrimOrCreateLabels(IEnumerable<TimelineActivity> p_activities)
        {
            // adapt show to activity counts
            int l_textCountDif = p_activities.Count() - m_textList.Count;
            if (l_textCountDif > 0)
            {
                for (int i = 0; i < l_textCountDif; ++i)
                {
                    var l_timelineLabel = Instantiate(m_timelineLabel, m_scrollRect.content);
                    m_textList.Add(l_timelineLabel);
                }
            }
            else
            {
                l_textCountDif = System.Math.Abs(l_textCountDif);
                for (int i = l_textCountDif - 1; i >= 0; --i)
                {
                    var l_timelineLabel = m_textList[i];
                    m_textList.RemoveAt(i);
                    Destroy(l_timelineLabel.gameObject);
                }
            }

            return l_textCountDif != 0;
        }

        private void RedistributeFields(IEnumerable<TimelineActivity> p_activities, RecordToTimeline p_recordToTimeline)
        {
            var l_activities = p_activities.ToArray();

            for (int i = 0; i < l_activities.Length; ++i)
            {
                var l_timelineLabel = m_textList[i];
                var l_activity = l_activities[i];
                // Copied in each iteration so each listener keeps its own index.
                int l_index = i;

                l_timelineLabel.TextField.text = l_activity.Label;
                l_timelineLabel.m_Start = l_activity.OriginTime;
                l_timelineLabel.m_Duration = l_activity.Duration;

                // Old listeners are removed so a reused label does not call back more than once.
                l_timelineLabel.TextField.onEndEdit.RemoveAllListeners();
                l_timelineLabel.TextField.onEndEdit.AddListener((p_text) =>
                                                                    {
                                                                        // index - 1 due to definition activity in record to timeline
                                                                        p_recordToTimeline.SetActivityLabel(l_index - 1, p_text);
                                                                    });
            }
        }

        private void PlaceLabels()
        {
            foreach (var l_textField in m_textList)
            {
                // Width equals duration and x equals start, in the content's units; y sits 75% of
                // the view height downward, e.g. a view 200 high gives y = -150. sizeDelta and
                // anchoredPosition are struct values, so each is read, changed and written back.
                var l_size = l_textField.Background.sizeDelta;
                l_size.x = l_textField.m_Duration;
                l_textField.Background.sizeDelta = l_size;

                var l_position = l_textField.Background.anchoredPosition;
                l_position.x = l_textField.m_Start;
                l_position.y = -(m_viewTransform.sizeDelta.y * 0.75f);
                l_textField.Background.anchoredPosition = l_position;
            }
        }
    }
}
