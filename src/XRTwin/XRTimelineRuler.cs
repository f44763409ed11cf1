using Battlehub.RTEditor;
using GARTATRO.RuntimeEditor;
using TMPro;
using UnityEngine;

namespace XRTwin
{
    public class XRTimelineRuler : TimelineRuler
    {
        /// <summary>
        /// Places the ruler texts left to right one ThickSize apart, beginning at x = 20 rather
        /// than 0, for example 20, 20 + ThickSize, 20 + 2 * ThickSize.
        /// </summary>
        protected override void LayoutChildren()
        {
            // the origin is on the left side
            float l_posX = 20;
            foreach (TimelineText l_text in m_textList)
            {
                var l_transform = l_text.transform as RectTransform;
                // Texts without a RectTransform are skipped and do not advance the position.
                if(l_transform == null) continue;
                var l_position = l_transform.anchoredPosition;
                l_position.x = l_posX; // instead of m_posX = 0 the start needs a slight offset
                l_transform.anchoredPosition = l_position;
                l_posX += ThickSize;
                l_text.ForceMeshUpdate();
            }
        }
    }
}
