/*
 * Drives a timeline editor view. It holds a Timeline model, sizes the scroll view and ruler to the
 * timeline's duration and zoom, and draws the ruler, pointer, grid and an item preview into a
 * RawImage through an offscreen TimelineCamera. Awake builds the model, the zoom table and the
 * camera. Start sets the grid parameters, subscribes to pointer, box-selection, rect, scroll and
 * play-control events, then sizes the view. Handlers change the frame, selection or item positions
 * and set drawEnable, and LateUpdate turns that flag into at most one RenderGraphics per frame.
 * The zoom factor is the horizontal scrollbar size, mapped to a TimelineScale through m_zoomScale.
 */
using Battlehub.RTEditor;
using Battlehub.UIControls;
using GARTATRO.RuntimeEditor;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Grid = Battlehub.RTEditor.TimelineGrid;

namespace GARTATRO.RuntimeEditor
{
    public class TimelineController : MonoBehaviour
    {
        /// <summary>
        /// Passed to the TimelineCamera as its background in Awake.
        /// </summary>
        [SerializeField] protected Color m_backgroundColor = new Color32(39, 39, 39, 255);

        [SerializeField] protected TimelineRuler m_ruler;
        [SerializeField] protected TimelinePointer m_pointer;
        [SerializeField] TimelineBoxSelection m_boxSelection;
        [SerializeField] protected ScrollRect m_scrollRect;
        [SerializeField] RectTransformChangeListener m_rtListener;
        [SerializeField] protected RawImage m_output;
        /// <summary>
        /// Pixel height per visible track; ResizeView multiplies it by VisibleTracksCount to get
        /// the content height.
        /// </summary>
        [SerializeField] uint m_trackHeight;
        [SerializeField] protected TimelineRenderer m_timelineRenderer;
        [SerializeField] protected Material m_defaultTimelineObjectMaterial;
        [SerializeField] protected Mesh m_defaultTimelineObjectShape;
        /// <summary>
        /// Candidate scales, scanned in array order by ComputeScale, so their order decides which
        /// one is chosen. A FRAME unit makes ComputeScale and ComputeThickCount throw.
        /// </summary>
        [SerializeField] TimelineScale[] m_scales;
        [SerializeField] PlayInputController m_playInputController;

        protected TimelineCamera m_camera;
        Timeline m_timeline;
        protected Grid m_timelineGrid;

        protected TimelineGridParameters gridParameters;
        protected Vector2 interval;
        /// <summary>
        /// Base of the logarithm stored in interval.x. It is captured from VertLinesSecondary (5 by
        /// default) in SubScribeEvents and kept after ResizeView and RenderGraphics change that
        /// parameter to 2.
        /// </summary>
        protected float m_intervalBase;

        /// <summary>
        /// Makes SubScribeEvents add its handlers only on the first call, while the interval and
        /// grid setup still run every time.
        /// </summary>
        bool m_eventAreReady;

        /// <summary>
        /// Set by handlers to request one RenderGraphics in the next LateUpdate, which clears it
        /// after drawing.
        /// </summary>
        public bool drawEnable;

        [SerializeField] protected TimelineScale m_currentScale;
        /// <summary>
        /// Pixel width of one primary tick on the ruler, recomputed from the content or viewport
        /// width whenever the scale changes.
        /// </summary>
        protected int m_thickSize;
        /// <summary>
        /// Maps ranges of zoom percentages to scales. The keys are sequences, and a lookup has to
        /// scan them with Contains (see SelectTimeLineScale), not index by value.
        /// </summary>
        protected Dictionary<IEnumerable<int>, TimelineScale> m_zoomScale;

        private int m_nextOffset = 1;
        private int m_offsetAcceleration = 1;

        /// <summary>
        /// Horizontal scrollbar size, from 0 to 1. Times 100 it is the zoom percentage used to pick
        /// a scale. Awake starts it at 1.
        /// </summary>
        [SerializeField] protected float m_zoomFactor;
        //Action called when Time changed
        public event Action<int> SampledChanged;
        public event Action<bool> PlayStopReplay;
        public bool HasAutoSelection { get; set; }
        public bool HasMultiSelection { get; set; }

        public Toggle PlayStop => m_playInputController.PlayStopToggle;
        /// <summary>
        /// Setting the timeline recomputes the tick width as the viewport width divided by the tick
        /// count of the scale picked for its duration, then pushes that width to the ruler.
        /// m_scrollRect, m_scales and m_ruler must be assigned before the first assignment.
        /// </summary>
        protected Timeline Timeline
        {
            get { return m_timeline; }
            set
            {
                m_timeline = value;
                var viewPortSize = m_scrollRect.viewport.rect.size;
                var scale = m_scales[ComputeScale()];
                m_thickSize = Mathf.FloorToInt(viewPortSize.x / ComputeThickCount(scale));
                m_ruler.ThickSize = Convert.ToUInt32(m_thickSize);
            }
        }

        protected virtual void Awake()
        {
            // Must be 1 before InitTimeLine, which divides 100 times this factor among the kept
            // scales.
            m_zoomFactor = 1f;
            // Assigned before InitTimeLine, because ComputeScale reads Timeline.Duration.
            Timeline = new Timeline(60f, 60f);
            m_zoomScale = new Dictionary<IEnumerable<int>, TimelineScale>();
            InitTimeLine();
            m_camera = new TimelineCamera(m_output) { Background = m_backgroundColor };
            m_timelineGrid = m_output.gameObject.AddComponent<Grid>();
            m_timelineRenderer.Init(m_camera.Camera);
            // Keeps m_zoomFactor equal to the scrollbar size whenever the scrollbar moves.
            m_scrollRect.horizontalScrollbar.onValueChanged.AddListener(OnScrollValueChanged);
        }

        protected virtual void OnDestroy()
        {
            UnregisterEventHandler();
            UnsubscribePointerEvents();
            UnsubscribeBoxEvents();
            UnsubscribeRectEvent();
            UnsubscribeReplayControl();
            // Removes every listener on the horizontal scrollbar, not only the one added in Awake.
            m_scrollRect.horizontalScrollbar.onValueChanged.RemoveAllListeners();
        }

        protected virtual void Start()
        {
            // gridParameters must exist before SubScribeEvents reads VertLinesSecondary from it.
            CreateDefaultGridParameters();
            m_eventAreReady = false;
            drawEnable = false;
            SubScribeEvents();
            // Matches the output image to the viewport and sizes the content once the handlers are
            // in place.
            OnRectTransformChanged();
        }

        protected void OnScrollValueChanged(float p_value)
        {
            m_zoomFactor = m_scrollRect.horizontalScrollbar.size;
        }

        void LateUpdate()
        {
            // A resized render texture forces a redraw even when no handler asked for one.
            if (m_camera.RenderTexture.TryResizeRenderTexture())
                drawEnable = true;
            if (drawEnable)
            {
                RenderGraphics();
                drawEnable = false;
            }
        }


        /// <summary>
        /// Empty hook for subclasses. It runs once, from the first SubScribeEvents call, and the
        /// matching unregister hook runs in OnDestroy.
        /// </summary>
        protected virtual void RegisterEventHandler()
        {

        }

        protected virtual void UnregisterEventHandler()
        {

        }

        void SubScribeEvents()
        {
            if (!m_eventAreReady)
            {
                RegisterEventHandler();
                // The first scroll change replaces this one-shot handler with
                // OnScrollRectValueChanged, so scrolling only starts triggering renders after that
                // first change.
                m_scrollRect.onValueChanged.AddListener(OnInitScrollRectValueChanged);
                SubscribePointerEvents();
                SubscribeBoxEvents();
                SubscribeRectEvent();
                SubscribeEventPlayControl();
                m_eventAreReady = true;
            }
            m_intervalBase = gridParameters.VertLinesSecondary;
            // Stores the horizontal interval as an exponent; the y exponent of 1 gives
            // HorLinesSecondary to the first power in RenderGraphics.
            interval = new Vector2(Mathf.Log(ResizeClip((float)Timeline.FramesCount), m_intervalBase), 1);
            ApplyGridParameters();
            SetSample(0);
        }
        public virtual void SetSample(int p_frame)
        {
            var frame = p_frame;
            // Clamps to 0 through FramesCount inclusive. With 60 frames, -5 becomes 0 and 75
            // becomes 60.
            frame = Math.Min(Math.Max(frame, 0), Convert.ToInt32(Timeline.FramesCount));
            m_pointer.SetSample(frame);
        }
        /// <summary>
        /// Same clamp as SetSample, but through the pointer's setter that does not notify.
        /// </summary>
        public virtual void SetSampleWithoutNotify(int p_frame)
        {
            var frame = p_frame;
            frame = Math.Min(Math.Max(frame, 0), Convert.ToInt32(Timeline.FramesCount));
            m_pointer.SetSampleWithoutNotify(frame);
        }
        public void NextFrame()
        {
            var currentFrame = m_pointer.GetSample();
            // Steps forward only while below LastFrame, so at the last frame nothing happens.
            if (currentFrame < Timeline.LastFrame)
            {
                currentFrame = currentFrame + 1;
                m_pointer.SetSample(currentFrame);
            }
        }
        public void PrevFrame()
        {
            var currentFrame = m_pointer.GetSample();
            // Steps back only while above FirstFrame, so at the first frame nothing happens.
            if (currentFrame > Timeline.FirstFrame)
            {
                currentFrame = currentFrame - 1;
                m_pointer.SetSample(currentFrame);
            }
        }
        /// <summary>
        /// Jumps straight to the timeline's last frame without clamping.
        /// </summary>
        public void LastFrame()
        {
            m_pointer.SetSample((int)Timeline.LastFrame);
        }
        public void FirstFrame()
        {
            m_pointer.SetSample((int)Timeline.FirstFrame);
        }
        /// <summary>
        /// Example: 60 frames gives (60 + 2) / 12 ≈ 5.17. SubScribeEvents takes the log of this in
        /// base VertLinesSecondary, and RenderGraphics raises that same base back to that
        /// power.
        /// </summary>
        protected float ResizeClip(float p_samples)
        {
            return (p_samples + 2) / 12;
        }

        void CreateDefaultGridParameters()
        {
            gridParameters = new TimelineGridParameters
            {
                VertLines = 12,
                VertLinesSecondary = 5,
                HorLines = 10,
                HorLinesSecondary = 2,
                LineColor = new Color(1, 1, 1, 0.1f),
                FixedHeight = 26
            };
        }

        protected void ApplyGridParameters()
        {
            // The pointer is optional, but m_timelineGrid is used unchecked, so this needs Awake
            // to have run.
            if (m_pointer != null)
                m_pointer.SetGridParameters(gridParameters);

            m_timelineGrid.SetGridParameters(gridParameters);
        }


        /// <summary>
        /// Returns the index of the first scale whose length in seconds is strictly less than the
        /// duration, or the last index when none is. Example: with scales of 1 minute, 10 s and 1 s
        /// and a 60 s timeline, 60 &gt; 60 fails, 60 &gt; 10 holds, so the result is 1.
        /// </summary>
        int ComputeScale()
        {
            for (int i = 0; i < m_scales.Length; i++)
            {
                float scaleAsSeconds = 1;
                switch (m_scales[i].DisplayUnit)
                {
                    case TimelineScale.Unit.SECOND:
                        scaleAsSeconds = m_scales[i].Value;
                        break;
                    case TimelineScale.Unit.MINUTE:
                        scaleAsSeconds = m_scales[i].Value * 60;
                        break;
                    case TimelineScale.Unit.HOUR:
                        scaleAsSeconds = m_scales[i].Value * 3600;
                        break;
                    case TimelineScale.Unit.FRAME:
                    default:
                        throw new ArgumentOutOfRangeException();
                }
                if (Timeline.Duration > scaleAsSeconds)
                    return i;
            }
            return m_scales.Length - 1;
        }

        /// <summary>
        /// Counts the ticks needed to span the duration, both ends included: floor(duration / scale
        /// seconds) + 1. A 60 s timeline on a 10 s scale gives 6 + 1 = 7.
        /// </summary>
        protected int ComputeThickCount(TimelineScale p_scale)
        {
            var scaleAsSecond = 1f;
            switch (p_scale.DisplayUnit)
            {
                case TimelineScale.Unit.SECOND:
                    scaleAsSecond = p_scale.Value;
                    break;
                case TimelineScale.Unit.MINUTE:
                    scaleAsSecond = p_scale.Value * 60;
                    break;
                case TimelineScale.Unit.HOUR:
                    scaleAsSecond = p_scale.Value * 3600;
                    break;
                case TimelineScale.Unit.FRAME:
                default:
                    throw new ArgumentOutOfRangeException();
            }
            return Mathf.FloorToInt(Timeline.Duration / scaleAsSecond) + 1;
        }

        protected void OnRectTransformChanged()
        {
            var size = m_scrollRect.viewport.rect.size;
            // Keeps the RawImage the same size as the viewport, so the camera output fills it
            // without stretching.
            if (size != m_output.rectTransform.sizeDelta)
            {
                m_output.rectTransform.sizeDelta = size;
            }
            ResizeView();
        }

        protected void InitTimeLine()
        {
            m_currentScale = m_scales[ComputeScale()];
            var index = Array.IndexOf(m_scales, m_currentScale);
            // Keeps the scales from the one picked by duration onward, reversed, so the finest of
            // them comes first and gets the lowest zoom range. Take(Length) caps the count but
            // does not drop the last scale.
            var clampedScale = m_scales.Skip(index).Take(m_scales.Length).Reverse();
            // Splits 100 times the zoom factor evenly across the kept scales. With a factor of 1
            // and 4 scales, this gives 25.
            var factor = Convert.ToInt32(m_zoomFactor * 100 / clampedScale.Count());
            var rangeToMatch = Enumerable.Range(0, factor + 1);
            m_zoomScale.Clear();
            foreach (var item in clampedScale)
            {
                m_zoomScale.Add(rangeToMatch, item);
                // Each next range starts at the previous maximum. With 25 this gives 0..25,
                // 25..50, 50..75 and 75..100, so neighbouring ranges share their boundary value.
                rangeToMatch = Enumerable.Range(rangeToMatch.Max(), factor + 1);
            }
        }

        void ResizeView()
        {
            var viewPortSize = m_scrollRect.viewport.rect.size;
            var contentSize = m_scrollRect.content.sizeDelta;
            // Keeps the height above zero for later divisions and sizing.
            contentSize.y = Mathf.Max(contentSize.y, Mathf.Epsilon);
            // Zoom 0.5 becomes 50, which picks the scale whose range contains 50.
            m_currentScale = SelectTimeLineScale(Mathf.RoundToInt(m_zoomFactor * 100));
            // The tick width comes from the current content width, before the content is resized
            // below.
            m_thickSize = Mathf.FloorToInt(contentSize.x / ComputeThickCount(m_currentScale));
            m_ruler.CurrentTimeScale = m_currentScale;
            m_ruler.PrimaryThickCount = m_currentScale.NumberThick(Timeline.Duration);
            m_ruler.ThickSize = Convert.ToUInt32(m_thickSize);
            //Resize Scroll RectView for horizontal scrollBar precision
            float length = m_currentScale.ComputeSize2(Timeline.Duration, m_thickSize / m_zoomFactor);
            Debug.Log($"Nb thick {m_ruler.PrimaryThickCount}");
            // Content is never narrower than the viewport, so the scrollbar size stays at most 1.
            var xLength = Mathf.Max(length, viewPortSize.x);
            var yLength = Timeline.VisibleTracksCount * m_trackHeight;
            Debug.Log(xLength);
            Debug.Log(yLength);
            m_scrollRect.content.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, xLength);
            m_scrollRect.content.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, yLength);
            // The grid's vertical lines follow the ruler's primary ticks, each split into 2
            // secondary steps.
            gridParameters.VertLines = m_ruler.PrimaryThickCount;
            gridParameters.VertLinesSecondary = 2;
            ApplyGridParameters();
            m_ruler.ResizeView();
        }

        /// <summary>
        /// Returns the scale of the first key found that contains the percentage. When no range
        /// holds it, the current scale is kept.
        /// </summary>
        protected TimelineScale SelectTimeLineScale(int p_factor)
        {
            foreach (var item in m_zoomScale)
            {
                if (item.Key.Contains(p_factor))
                {
                    return item.Value;
                }
            }
            return m_currentScale;
        }

        TimelineScale SelectTimeLineScale()
        {
            var index = Array.IndexOf(m_scales, m_currentScale);
            if (m_scales.Length<index)
                return m_scales[index + 1];
            return m_scales[index];
        }


        /// <summary>
        /// One-shot handler. It swaps itself for the rendering handler on the first scroll change.
        /// </summary>
        void OnInitScrollRectValueChanged(Vector2 p_value)
        {
            SubscribeScrollViewEvent();
        }
        void OnScrollRectValueChanged(Vector2 p_value)
        {
            RenderGraphics();
        }

        /// <summary>
        /// Re-reads the zoom from the scrollbar, reselects the scale and tick width, and updates
        /// the ruler and grid. Then it draws the ruler, pointer and item preview and renders the
        /// camera. The ruler is resized last, after the new tick values are set.
        /// </summary>
        protected virtual void RenderGraphics()
        {
            var viewPortSize = m_scrollRect.viewport.rect.size;
            viewPortSize.y = Mathf.Max(viewPortSize.y, Mathf.Epsilon);
            // Scrollbar value and size give the normalized scroll position and the visible
            // fraction on each axis.
            var viewPos = new Vector2(m_scrollRect.horizontalScrollbar.value, m_scrollRect.verticalScrollbar.value);
            var viewSize = new Vector2(m_scrollRect.horizontalScrollbar.size, m_scrollRect.verticalScrollbar.size);
            var contentSize = m_scrollRect.content.sizeDelta;
            contentSize.y = Mathf.Max(contentSize.y, Mathf.Epsilon);
            m_zoomFactor = m_scrollRect.horizontalScrollbar.size;
            m_currentScale = SelectTimeLineScale(Mathf.RoundToInt(m_zoomFactor * 100));
            m_thickSize = Mathf.FloorToInt(contentSize.x / ComputeThickCount(m_currentScale));
            m_ruler.PrimaryThickCount = m_currentScale.NumberThick(Timeline.Duration);
            Debug.Log(m_thickSize);
            Debug.Log(contentSize.x);
            m_ruler.ThickSize = Convert.ToUInt32(m_thickSize);
            Debug.Log($"Nb thick {m_ruler.PrimaryThickCount}");
            m_ruler.CurrentTimeScale = m_currentScale;
            gridParameters.VertLines = m_ruler.PrimaryThickCount;
            gridParameters.VertLinesSecondary = 2;
            ApplyGridParameters();
            var currentInterval = interval;
            // Converts the stored exponents back into line spacing. ResizeView and RenderGraphics
            // set VertLinesSecondary to 2, so the base stored when interval was computed is used.
            currentInterval.x = Mathf.Pow(m_intervalBase, currentInterval.x);
            currentInterval.y = Mathf.Pow(gridParameters.HorLinesSecondary, currentInterval.y);
            m_ruler.UpdateGraphics(viewPortSize.x, contentSize.x, viewPos.x, viewSize.x, currentInterval.x, Timeline.FrameRate);
            m_pointer.UpdateGraphics(viewPortSize, contentSize, viewPos, viewSize, currentInterval);
            // Number of scale steps the timeline spans. It sizes the single preview bar: 6 steps
            // at a 50 px tick width gives 300 px.
            var timelineDuration = Timeline.Duration / m_currentScale.Duration;
            var timelinePreview = new ITimelineDrawable[]
            {
                new TimelineActivity(DrawFrom(0), m_thickSize*timelineDuration, m_defaultTimelineObjectShape, m_defaultTimelineObjectMaterial, "", false){
                }
            };
            m_timelineRenderer.UpdateGraphics(viewPortSize, contentSize, viewPos, viewSize, currentInterval, timelinePreview, true);
            m_camera.Render();
            m_ruler.ResizeView();
        }

        /// <summary>
        /// Converts a time into an x offset in steps of the current scale. With a scale duration of
        /// 10 and 50 px ticks, time 20 maps to 2 × 50 = 100.
        /// </summary>
        protected float DrawFrom(int p_time)
        {
            var scaleSteps = p_time / m_currentScale.Duration;
           return scaleSteps * m_thickSize;
        }


        protected virtual void OnTimelineClick(TimelinePointer.PointerArgs p_args)
        {
            Debug.Log("OnTimelineClick() called.");
            // Clicks change the selection only when auto-selection is on.
            if (!HasAutoSelection) return;
            //Toggle selected item
            var coord = new Vector2Int(p_args.Col, p_args.Row);
            var trackItem = TryGetItemWithinRange(coord, p_args.Range);
            if (trackItem != null)
            {
                // Clicking an unselected item without multi-selection clears the rest first.
                // Clicking an already selected item, or any item with multi-selection on, only
                // adds it.
                if (!trackItem.Track.IsSelected(trackItem.Frame)
                    && !HasMultiSelection)
                {
                    Timeline.ClearSelectedItems();
                }
                trackItem.Track.SelectItem(trackItem);
            }
            else
            {
                // Clicking empty space clears the selection unless multi-selection is on.
                if (!HasMultiSelection)
                {
                    Timeline.ClearSelectedItems();
                }
            }
            var items = Timeline.SelectedItems.ToArray();
            Debug.Log(items.Length);
        }

        protected virtual void OnTimelineSampleChanged(int p_sample)
        {
            var l_frame = Convert.ToUInt32(p_sample);
            // Prefers a selected item at this frame over any item. FirstOrDefault takes the first
            // non-null track result, so the ?? fallback only applies when no track has a selected
            // item there.
            var item = Timeline.Tracks.Select(p_track => p_track.GetSelectedItem(l_frame)).FirstOrDefault(p_item => p_item != null) ??
                       Timeline.Tracks.Select(p_track => p_track.GetItem(l_frame)).FirstOrDefault(p_item => p_item != null);
            // With auto-selection on, the selection becomes exactly the found item, or empty when
            // no track has an item at this frame.
            if (HasAutoSelection)
            {
                Timeline.ClearSelectedItems();
                item?.Track.SelectItem(item);
            }
            // Requests a redraw and re-raises the frame through SampledChanged.
            drawEnable = true;
            OnSampledChanged(p_sample);
        }

        protected virtual void OnTimelineDrag(int p_delta)
        {
            Debug.Log("Drag...");
            var items = Timeline.SelectedItems.ToList();
            // the leading key moves first, so that no key moves onto the frame of a selected key not yet moved
            foreach (var item in items.OrderBy(p_item => p_delta > 0 ? -(long)p_item.Frame : p_item.Frame))
            {
                if (p_delta > 0)
                {
                    // The delta's magnitude is passed as an unsigned step count, and its sign
                    // picks the direction.
                    item.Track.MoveForward(item, Convert.ToUInt32(p_delta));
                }
                else
                {
                    item.Track.MoveBackward(item, Convert.ToUInt32(Math.Abs(p_delta)));
                }
            }
            // Runs once after every selected item has moved, with the whole moved set.
            Timeline.Resize(items);
            drawEnable = true;
        }

        protected virtual void OnTimelineDrop()
        {
            Debug.Log("Drop...");
            drawEnable = true;
        }

        private void OnBeginBoxSelection(TimelineBoxSelectionCancelArgs p_args)
        {
            // A box selection that starts on an item already selected is cancelled, which leaves
            // the pointer's drag in progress. Otherwise the drag is turned off so the box takes
            // over.
            if (m_pointer.GetKeyframeCoordinate(p_args.LocalPoint, clamp: true, squareMode: false, out Vector2Int coord))
            {
                TrackItem item = TryGetItemWithinRange(coord, m_pointer.Range);
                if (item != null)
                {
                    if (item.Track.IsSelected(item.Frame))
                    {
                        p_args.Cancel = true;
                    }
                }
            }

            if (!p_args.Cancel)
            {
                m_pointer.IsDragInProgress = false;
            }
        }

        private void OnBoxSelection(Vector2Int p_min, Vector2Int p_max)
        {
            m_pointer.IsDragInProgress = false;
            int visibleTracksCount = Timeline.VisibleTracksCount;
            // Clamps the rows to the visible tracks, the bottom row to the last visible index.
            p_min.y = Mathf.Clamp(p_min.y, 0, visibleTracksCount);
            p_max.y = Mathf.Clamp(p_max.y, 0, visibleTracksCount - 1);

            Track track = Timeline.GetVisibleTrack(p_min.y);
            if (track == null)
            {
                return;
            }
            // Converts visible-row positions into track indices, which is what Select iterates.
            p_min.y = Convert.ToInt32(track.Index);

            track = Timeline.GetVisibleTrack(p_max.y);
            p_max.y = Convert.ToInt32(track.Index);
            if (track.Children != null)
            {
                // A box ending on a parent track extends over its children. A track at index 7
                // with 2 children makes the max row 9.
                p_max.y += track.Children.Length;
            }

            Select(p_min, p_max);
        }
        #region SubscribeEvents

        void SubscribePointerEvents()
        {
            if (m_pointer != null)
            {
                m_pointer.PointerDown += OnTimelineClick;
                m_pointer.SampleChanged += OnTimelineSampleChanged;
                m_pointer.Drag += OnTimelineDrag;
                m_pointer.Drop += OnTimelineDrop;
            }
        }

        void UnsubscribePointerEvents()
        {
            if (m_pointer != null)
            {
                m_pointer.PointerDown -= OnTimelineClick;
                m_pointer.SampleChanged -= OnTimelineSampleChanged;
                m_pointer.Drag -= OnTimelineDrag;
                m_pointer.Drop -= OnTimelineDrop;
            }
        }

        /// <summary>
        /// Swaps the one-shot init handler for the rendering handler.
        /// </summary>
        void SubscribeScrollViewEvent()
        {
            if (m_scrollRect != null)
            {
                m_scrollRect.onValueChanged.RemoveListener(OnInitScrollRectValueChanged);
                m_scrollRect.onValueChanged.AddListener(OnScrollRectValueChanged);
            }
        }

        /// <summary>
        /// Reverses that swap, restoring the init handler and dropping the rendering one.
        /// </summary>
        void UnsubscribeScrollViewEvent()
        {
            if (m_scrollRect != null)
            {
                m_scrollRect.onValueChanged.AddListener(OnInitScrollRectValueChanged);
                m_scrollRect.onValueChanged.RemoveListener(OnScrollRectValueChanged);
            }
        }

        void SubscribeBoxEvents()
        {
            if (m_boxSelection != null)
            {
                m_boxSelection.BeginSelection += OnBeginBoxSelection;
                m_boxSelection.Selection += OnBoxSelection;
            }
        }

        void UnsubscribeBoxEvents()
        {
            if (m_boxSelection != null)
            {
                m_boxSelection.BeginSelection -= OnBeginBoxSelection;
                m_boxSelection.Selection -= OnBoxSelection;
            }
        }

        void SubscribeRectEvent()
        {
            if (m_rtListener != null)
            {
                m_rtListener.RectTransformChanged += OnRectTransformChanged;
            }
        }

        void UnsubscribeRectEvent()
        {
            if (m_rtListener != null)
            {
                m_rtListener.RectTransformChanged -= OnRectTransformChanged;
            }
        }

        /// <summary>
        /// Wires the play controls to frame navigation. The play/stop toggle is re-raised as
        /// PlayStopReplay.
        /// </summary>
        void SubscribeEventPlayControl()
        {
            m_playInputController.PlayStopToggle.onValueChanged.AddListener(OnPlayStopReplay);
            m_playInputController.NextFrameButton.onClick.AddListener(NextFrame);
            m_playInputController.PrevFrameButton.onClick.AddListener(PrevFrame);
            m_playInputController.FirstFrameButton.onClick.AddListener(FirstFrame);
            m_playInputController.LastFrameButton.onClick.AddListener(LastFrame);
        }

        void UnsubscribeReplayControl()
        {
            m_playInputController.CleanListeners();
        }
        #endregion

        /// <summary>
        /// Searches outward from the given frame, checking frame - d before frame + d at each
        /// distance d up to p_maxRange, so the earlier item wins a tie. Example: frame 10, range 2,
        /// items at 8 and 12: it checks 10, then 9 and 11, then 8, and returns the item at 8.
        /// Returns null when the row has no visible track or nothing lies within range.
        /// </summary>
        TrackItem TryGetItemWithinRange(Vector2Int p_coord, int p_maxRange)
        {
            uint range = 0u;
            int row = p_coord.y;
            uint currentFrame = Convert.ToUInt32(p_coord.x);
            Track track = Timeline.GetVisibleTrack(row);
            if (track != null)
            {
                row = Convert.ToInt32(track.Index);
                while (range <= p_maxRange)
                {
                    if (track.HasItem(currentFrame - range))
                    {
                        return track.GetItem(currentFrame - range);
                    }

                    if (track.HasItem(currentFrame + range))
                    {
                        return track.GetItem(currentFrame + range);
                    }

                    range++;
                }
            }
            return null;
        }

        void Select(Vector2Int p_min, Vector2Int p_max)
        {
            uint framesCount = Timeline.FramesCount;
            // Columns are capped at the last frame.
            uint maxCol = Math.Min(Convert.ToUInt32(p_max.x), framesCount - 1);
            uint minCol = Convert.ToUInt32(p_min.x);

            uint maxRow = Convert.ToUInt32(p_max.y);
            uint minRow = Convert.ToUInt32(p_min.y);

            var trackItems = new List<TrackItem>();
            for (uint row = minRow; row <= maxRow; row++)
            {
                for (uint col = minCol; col <= maxCol; ++col)
                {
                    // Cells already selected are skipped, so only new items are passed to
                    // SelectItems.
                    if (Timeline.IsSelected(row, col))
                    {
                        continue;
                    }
                    TrackItem item = Timeline.GetItem(row, col);
                    if (item != null)
                    {
                        trackItems.Add(item);
                        Debug.Log(item.Frame);
                    }
                }
            }
            // Selects the whole rectangle's new items in one call, then requests a redraw.
            Timeline.SelectItems(trackItems.ToArray());
            drawEnable = true;
        }

        /// <summary>
        /// Overridable raiser for SampledChanged.
        /// </summary>
        protected virtual void OnSampledChanged(int p_sample)
        {
            SampledChanged?.Invoke(p_sample);
        }

        /// <summary>
        /// Overridable raiser for PlayStopReplay, fed by the play/stop toggle.
        /// </summary>
        protected virtual void OnPlayStopReplay(bool p_obj)
        {
            PlayStopReplay?.Invoke(p_obj);
        }
    }
}
