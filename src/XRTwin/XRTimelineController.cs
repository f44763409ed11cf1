/*
 * Timeline view for a loaded replay, built on TimelineController. At start it resolves the
 * ReplayController, sizes the timeline from the record's duration and frame count, loads the
 * record's notes and activities into a RecordToTimeline and subscribes itself for sample and play
 * events. Each sample setter updates m_currentSample and the frame and time labels, while
 * RenderGraphics recomputes scale, tick size and per-frame column width from the scroll view and
 * rebuilds the note, activity and tick drawables. Activities are inserted or fused at the current
 * sample, notes are navigated relative to it, and the edited metadata is handed out for saving.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GARTATRO.RuntimeEditor;
using GARTATRO.XRSuite.UI;
using TMPro;
using UnityEngine;

namespace XRTwin
{
    public class XRTimelineController : TimelineController
    {
        [SerializeField]
        private XRTimelineLabel m_xrTimelineLabel;

        [SerializeField]
        private TMP_Text m_frameNumberLabel;
        [SerializeField]
        private TMP_Text m_frameTimelineLabel;

        [SerializeField]
        private RecordToTimelineOption m_recordToTimelineOption;

        private IEnumerable<ITimelineDrawable> m_timelineDrawables;
        
        private RecordToTimeline m_recordToTimeline;
        private ReplayController m_replayController;
        /// <summary>
        /// Sample that the labels, activity edits and note navigation work from; set by every
        /// sample setter and by UpdateCurrentSample.
        /// </summary>
        private int m_currentSample;

        protected override void Start()
        {
            // Created before base.Start so it already exists when the base setup runs.
            m_recordToTimeline = new RecordToTimeline( m_recordToTimelineOption );

            base.Start();

            m_replayController = Battlehub.RTCommon.IOC.Resolve<ReplayController>();
            OnReplayLoaded();
            m_replayController.SubscribeSampleChanged( this );
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if( m_replayController != null )
            {
                m_replayController.UnsubscribeSampleChanged();
            }
        }

        private void OnReplayLoaded()
        {
            // Duration in whole seconds rounded up by TimeString; the sample count is the exact
            // frame count.
            uint timelineDuration = TimeString( m_replayController.RecordTime );
            Timeline = new Timeline( timelineDuration, (uint)m_replayController.FrameCount );
            
            InitTimeLine();
            OnRectTransformChanged();

            // Parameters are taken from the freshly laid out content before Initialize reads the
            // record at RecordPath.
            m_recordToTimeline.UpdateParameters( m_replayController, m_scrollRect.content.sizeDelta, m_currentScale, m_thickSize );
            m_recordToTimeline.Initialize( m_replayController.RecordPath );
        }

        /// <summary>
        /// Rounds a duration in seconds up to a step that grows with its length, from 1 s under 2 s
        /// to 30 min from one hour up. Except below 2 s, the result is the next step strictly above
        /// the value, so an exact multiple gains a full step: 40 s gives 45, 45 s gives 60, 100 s
        /// gives 120 and 3600 s gives 5400.
        /// </summary>
        private uint TimeString( float p_t )
        {
            TimeSpan timeSpan = TimeSpan.FromSeconds( p_t );
            int hour = (int)timeSpan.TotalHours;
            int min = (int)timeSpan.TotalMinutes;
            float sec = (float)timeSpan.TotalSeconds;

            if( hour >= 1 )
            {
                return (uint)( Mathf.FloorToInt( ( sec + 1800 ) / 1800 ) * 1800 );
            }

            if( min >= 30 )
            {
                return (uint)( Mathf.FloorToInt( ( sec + 900 ) / 900 ) * 900 );
            }

            if( min >= 15 )
            {
                return (uint)( Mathf.FloorToInt( ( sec + 300 ) / 300 ) * 300 );
            }

            if( min >= 5 )
            {
                return (uint)( Mathf.FloorToInt( ( sec + 120 ) / 120 ) * 120 );
            }

            if( min >= 2 )
            {
                return (uint)( Mathf.FloorToInt( ( sec + 60 ) / 60 ) * 60 );
            }

            if( min >= 1 )
            {
                return (uint)( Mathf.FloorToInt( ( sec + 30 ) / 30 ) * 30 );
            }

            if( sec >= 30 )
            {
                return (uint)( Mathf.FloorToInt( ( sec + 15 ) / 15 ) * 15 );
            }

            if( sec >= 15 )
            {
                return (uint)( Mathf.FloorToInt( ( sec + 5 ) / 5 ) * 5 );
            }

            if( sec >= 5 )
            {
                return (uint)( Mathf.FloorToInt( ( sec + 2 ) / 2 ) * 2 );
            }

            if( sec >= 2 )
            {
                return (uint)Mathf.FloorToInt( sec + 1 );
            }

            // Below 2 s the value is only rounded up, so 1.2 gives 2, an exact 1 stays 1 and 0
            // gives 0.
            return (uint)Mathf.CeilToInt( sec );
        }

        public override void SetSample(int p_sample)
        {
            base.SetSample( p_sample );
            m_currentSample = p_sample;

            // Falls back to the IOC container when called before Start has set m_replayController;
            // the other setters have no such fallback.
            float frameTime = ( m_replayController ? m_replayController : Battlehub.RTCommon.IOC.Resolve<ReplayController>() ).ReplayTime;
            SampleTextsUpdate( frameTime );
        }

        public override void SetSampleWithoutNotify(int p_sample)
        {
            base.SetSampleWithoutNotify( p_sample );
            m_currentSample = p_sample;

            float frameTime = m_replayController.ReplayTime;
            SampleTextsUpdate( frameTime );
        }

        public void UpdateCurrentSample( int p_currentFrame )
        {
            m_currentSample = p_currentFrame;
        }
        
        protected override void OnSampledChanged( int p_sample )
        {
            base.OnSampledChanged( p_sample );
            m_currentSample = p_sample;

            float frameTime = m_replayController.ReplayTime;
            SampleTextsUpdate( frameTime );
        }

        private void SampleTextsUpdate( float p_time )
        {
            if( m_frameNumberLabel )
            {
                m_frameNumberLabel.text = $"Frame {m_currentSample}";
            }

            if( m_frameTimelineLabel )
            {
                // Hours, minutes and seconds with invariant culture; hh is the hours component, so
                // whole days are not shown.
                m_frameTimelineLabel.text = TimeSpan.FromSeconds( p_time ).ToString(@"hh\:mm\:ss", CultureInfo.InvariantCulture );
            }
        }

        protected override void RenderGraphics()
        {
            Vector2 viewportSize = m_scrollRect.viewport.rect.size;
            viewportSize.y = Mathf.Max( viewportSize.y, Mathf.Epsilon );

            Vector2 scrollbarsValues = new Vector2( m_scrollRect.horizontalScrollbar.value, m_scrollRect.verticalScrollbar.value );
            Vector2 scrollbarsSizes = new Vector2( m_scrollRect.horizontalScrollbar.size, m_scrollRect.verticalScrollbar.size );

            Vector2 contentSize = m_scrollRect.content.sizeDelta;
            contentSize.y = Mathf.Max( contentSize.y, Mathf.Epsilon );

            // The horizontal scrollbar size, the visible fraction of the content, picks the time
            // scale as a whole percentage, e.g. 0.25 gives 25.
            m_zoomFactor = m_scrollRect.horizontalScrollbar.size;
            m_currentScale = SelectTimeLineScale( Mathf.RoundToInt( m_zoomFactor * 100 ) );

            // Tick width in pixels: content width split evenly over the scale's tick count,
            // floored.
            m_thickSize = Mathf.FloorToInt( contentSize.x / ComputeThickCount( m_currentScale ) );

            float timelineDuration = m_replayController.RecordTime;
            float timelineVisibleDuration = contentSize.x * m_currentScale.Duration / m_thickSize;
            // Pixels per frame: the content spans contentWidth / thickSize ticks of Duration
            // seconds each, so 1000 px with 50 px ticks of 10 s shows 200 s, and a 100 s record of
            // 3000 frames gives 0.5 * 1000 / 3000, about 0.167 px.
            float widthColumn = ( ( timelineDuration / timelineVisibleDuration ) * contentSize.x ) / m_replayController.FrameCount;

            m_pointer.ColumnWidth = widthColumn;
            m_pointer.SampleCount = m_replayController.FrameCount;
            
            m_ruler.PrimaryThickCount = m_currentScale.NumberThick( Timeline.Duration );
            m_ruler.ThickSize = Convert.ToUInt32( m_thickSize );
            m_ruler.CurrentTimeScale = m_currentScale;
            
            gridParameters.VertLines = m_ruler.PrimaryThickCount;
            gridParameters.VertLinesSecondary = 2;

            ApplyGridParameters();
            
            Vector2 intervalGraphics = interval;
            // Grid intervals are exponents here: x raises m_intervalBase and y raises the
            // secondary horizontal line count.
            intervalGraphics.x = Mathf.Pow( m_intervalBase, intervalGraphics.x );
            intervalGraphics.y = Mathf.Pow( gridParameters.HorLinesSecondary, intervalGraphics.y );
            
            m_ruler.UpdateGraphics( viewportSize.x, contentSize.x, scrollbarsValues.x, scrollbarsSizes.x, intervalGraphics.x, Timeline.FrameRate );
            m_pointer.UpdateGraphics( viewportSize, contentSize, scrollbarsValues, scrollbarsSizes, intervalGraphics );

            // A new list each render; notes, then activities, then ticks are appended to it by
            // reference, in the order handed to the renderer.
            m_timelineDrawables = new List<ITimelineDrawable>();
            
            m_recordToTimeline.UpdateParameters( m_replayController, contentSize, m_currentScale, m_thickSize );
            m_recordToTimeline.GetNoteDrawables( ref m_timelineDrawables );
            
            // Keeps only TimelineActivity items for the labels; the last entry is removed from
            // this separate list, leaving m_timelineDrawables unchanged.
            List<TimelineActivity> activityDrawable = m_recordToTimeline.GetActivityDrawables( ref m_timelineDrawables )
                                                                .Where( p_drawable => p_drawable is TimelineActivity ).Cast<TimelineActivity>().ToList();
            activityDrawable.RemoveAt( activityDrawable.Count - 1 );
            
            m_recordToTimeline.PopulateTicks( m_currentScale, Timeline.Duration, m_thickSize, ref m_timelineDrawables );

            m_timelineRenderer.UpdateGraphics( viewportSize, contentSize, scrollbarsValues, scrollbarsSizes, intervalGraphics, m_timelineDrawables, true );
            
            m_camera.Render();
            m_ruler.ResizeView();

            m_xrTimelineLabel.UpdateLabels( activityDrawable, m_recordToTimeline );
        }

        public void TogglePlayStop( bool p_isOn )
        {
            // An XRToggle is set through its own no-notify setter, any other toggle through the
            // standard one.
            if( PlayStop is XRToggle xrToggle )
            {
                xrToggle.SetOnWithoutNotify( p_isOn );
            }
            else
            {
                PlayStop.SetIsOnWithoutNotify( p_isOn );
            }
        }

        public void CreateActivity()
        {
            // Nothing is created at the first or last sample; an activity already under the sample
            // is fused there, otherwise a new one is inserted, and the view redraws at once.
            if( m_recordToTimeline.IsSampleAtBeginOrEnd( m_currentSample ) )
            {
                return;
            }
            
            if( m_recordToTimeline.IsActivityAtSample( m_currentSample, out RecordActivity activity ) )
            {
                m_recordToTimeline.FuseActivity( m_currentSample, activity );
            }
            else
            {
                m_recordToTimeline.InsertActivity( m_currentSample );
            }
            
            RenderGraphics();
        }

        public void GoToPreviousNote()
        {
            // Moves the pointer to the value GetPreviousNoteIndex returns for the current sample.
            m_pointer.SetSample( m_recordToTimeline.GetPreviousNoteIndex( m_currentSample ) );
        }

        public void GoToNextNote()
        {
            m_pointer.SetSample( m_recordToTimeline.GetNextNoteIndex( m_currentSample ) );
        }

        public RecordController.MetaDataRecord GetReplayMetas()
        {
            // Read by ReplayController.SaveReplay to write the record's metadata.
            return m_recordToTimeline.ReplayMetaData;
        }
    }
}
