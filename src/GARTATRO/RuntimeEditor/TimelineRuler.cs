using System.Collections.Generic;
using UnityEngine;
using System;
using Battlehub.RTEditor;

namespace GARTATRO.RuntimeEditor
{
    /// <summary>
    /// Main display of the timeline.
    /// Cannot do a lot of things versus this component (for now).
    /// </summary>
    public class TimelineRuler : MonoBehaviour
    {
        #region Variables
        /// <summary>
        /// Timeline thick text pool
        /// </summary>
        [SerializeField]
        public RectTransform m_textRoot = null;

        /// <summary>
        /// Prefab of text thick
        /// </summary>
        [SerializeField]
        private TimelineText m_textPrefab = null;

        /// <summary>
        /// Current list of text created
        /// </summary>
        protected List<TimelineText> m_textList;

        /// <summary>
        /// Property for current time scale
        /// </summary>
        public TimelineScale CurrentTimeScale { get; set; }

        /// <summary>
        /// Property for current time scale
        /// </summary>
        public TimelineScale SmallerCurrentTimeScale { get; set; }

        /// <summary>
        /// Number of text thick displayed
        /// </summary>
        public int PrimaryThickCount { get; set; }

        /// <summary>
        /// Size of a thick
        /// </summary>
        public uint ThickSize { get; set; }

        #endregion

        #region Unity Messages
        /// <summary>
        /// Refresh and UpdateGraphics iterate this list, so it must exist before the parent first
        /// calls ResizeView.
        /// </summary>
        private void Awake()
        {
            //Setup datas
            m_textList = new List<TimelineText>();
        }
        #endregion

        /// <summary>
        /// Entrypoint for this component.
        /// For now it is called by the parent component TimelineView
        /// </summary>
        public void ResizeView()
        {
            //Refresh content of what we are drawing
            Refresh();
            //Write content
            LayoutChildren();

        }
        /// <summary>
        /// Called when the parent is updating the view of the timeline.
        /// This component is just refreshing the text
        /// Make a call to TimelineView as parent still holds data about the current time
        /// </summary>
        /// <param name="p_viewportSize">Size of the view port. Here 'view port' height and width of the window in each way</param>
        /// <param name="p_contentSize">Size of the component from the parent (Usually the window from the component</param>
        /// <param name="p_scrollOffset">Current delta'd projection of the drawn value based on the parents view </param>
        /// <param name="p_scrollSize">How many scroll allowed</param>
        /// <param name="p_interval">The current time range displayed in the parent view</param>
        /// <param name="p_frameRate">Current fps rate from parent</param>
        public void UpdateGraphics(float p_viewportSize, float p_contentSize,
            float p_scrollOffset, float p_scrollSize,
            float p_interval, float p_frameRate)
        {
            //Get the max view port size
            float maxScroll = 0;
            // When the content fits inside the viewport, the maximum scroll stays zero and the
            // labels never move.
            if (p_contentSize > p_viewportSize)
            {
                maxScroll = p_contentSize - p_viewportSize;
            }

            //Get the current scroll
            var scroll = maxScroll * p_scrollOffset;
            // A negative offset would make the first tick index negative, which Convert.ToUInt32
            // rejects.
            if (scroll < 0)
            {
                scroll = 0;
            }

            //Refresh the background base on step size
            var pos = m_textRoot.anchoredPosition;
            // The root moves left only by the part of a tick already scrolled past, while whole
            // ticks are handled by renumbering the labels. With ThickSize 30 and scroll 95, x
            // becomes -5 and the first label reads tick 3.
            pos.x = -(scroll % (float)ThickSize);
            m_textRoot.anchoredPosition = pos;

            //Get the current thick
            if (ThickSize != 0)
            {
                //Initial thick pass to feed modulo. Used by the background refreshing too
                uint thickZero = Convert.ToUInt32(Mathf.FloorToInt(scroll / ThickSize));

                //Make the update of the text into the ruler
                foreach (TimelineText timelineText in m_textList)
                {
                    //Update current text
                    timelineText.Text = CurrentTimeScale.ThickText(thickZero, true);
                    //For next text, set next thick
                    thickZero += 1;
                }
            }
        }
        #region Private

        #region Refreshing
        /// <summary>
        /// Refresh graphics about thick text about the timeline view.
        /// Handle item adding or removing
        /// </summary>
        private void Refresh()
        {
            //Feed pool as it is possible to increase thick since last update
            var count = PrimaryThickCount + 1 - m_textList.Count;
            //Add thickness
            if (count > 0)
            {
                // One label more than PrimaryThickCount is kept, so a label still covers the right
                // edge while the root is shifted by up to one tick.
                for (int i = 0; i < count; i++)
                {
                    TimelineText timelineText = GameObject.Instantiate(m_textPrefab, m_textRoot);
                    // Labels created here are always secondary, never primary.
                    timelineText.IsSecondary = true;
                    timelineText.IsPrimary = false;
                    m_textList.Add(timelineText);
                }
            }
            else //Remove thick 
            {
                // When the count already matches, this is Abs(0) and nothing is removed.
                count = Math.Abs(count);
                for (int i = 0; i < count; i++)
                {
                    //Get the last elem
                    int last = m_textList.Count - 1;
                    // Labels are removed from the end, so the survivors keep their positions and
                    // tick order.
                    TimelineText toRemove = m_textList[last];
                    //Remove it from the list
                    m_textList.RemoveAt(last);
                    //Destroy the object
                    GameObject.Destroy(toRemove.gameObject);
                }
            }
        }
        #endregion
        #region Layout Children
        /// <summary>
        /// Run after Refresh, so labels added in that pass are also placed and sized.
        /// </summary>
        protected virtual void LayoutChildren()
        {
            //Init position of the text
            float size = 0;

            //Setting up the text position into the ruler
            foreach (TimelineText timelineText in m_textList)
            {
                //Getting handler
                Transform currentTransform = timelineText.transform;

                RectTransform rectTransform = currentTransform as RectTransform;
                if (rectTransform == null)
                {
                    // A label without a RectTransform is skipped and does not take a slot, so the
                    // next label moves into its position.
                    continue;
                }

                Vector2 pos = rectTransform.anchoredPosition;
                Vector2 scale = rectTransform.sizeDelta;

                // Labels sit side by side at index times ThickSize. With ThickSize 30 they are at
                // 0, 30 and 60.
                pos.x = size;
                scale.x = ThickSize;

                rectTransform.anchoredPosition = pos;
                rectTransform.sizeDelta = scale;

                // ForceMeshUpdate comes after the resize, so the text is laid out again to the new
                // width.
                size += ThickSize;

                //Update text
                timelineText.ForceMeshUpdate();
            }
        }
        #endregion
        #endregion
    }
}
