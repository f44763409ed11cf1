/*
 * A runtime-editor timeline control built on TimelineControl. Awake builds a Timeline with an
 * interval swimline and a key swimline and finds the child Dopesheet, key and interval managers,
 * ScrollRect and RawImage. At the end of the first frame, InitBuffer finds the graphics camera,
 * places the text label under the parent Canvas, renders once and starts listening to scrolling.
 * Redraws are requested by setting m_drawEnable, which Update turns into at most one render per
 * frame. Zoom is kept in m_lsInterval as exponents of the grid's secondary line counts. Row and
 * keyframe edits go through the Dopesheet clip and keep VisibleRowsCount in step.
 */
using Battlehub.RTCommon;
using Battlehub.RTEditor;
using GARTATRO.RuntimeEditor;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace GARTATRO.RuntimeEditor
{
    /// <summary>
    /// A negative execution order makes Unity run this component's Awake, OnEnable and Update
    /// before those of scripts left at the default order 0.
    /// </summary>
    [DefaultExecutionOrder(-62)]
    public class LSTimelineControl : TimelineControl
    {
        #region Private Fields

        /// <summary>
        /// Prefab instantiated under the parent Canvas in InitBuffer; it must contain an
        /// LSTimelineLabel in its children.
        /// </summary>
        [SerializeField]
        private GameObject m_textLabel;

        private Dopesheet m_lsDopesheet;
        private Camera m_lsCamera;
        private RawImage m_lsOutput;
        private RenderTextureCamera m_lsRtCamera;
        private TimelineGridParameters m_lsTimelineGridParams;
        private ScrollRect m_lsScrollRect;
        /// <summary>
        /// Row height in pixels, set to 26 in Awake and read through FixedHeight.
        /// </summary>
        private float m_lsFixedHeight;
        /// <summary>
        /// Zoom exponents: RenderGraphics raises VertLinesSecondary to x and HorLinesSecondary to
        /// y. ChangeInterval clamps x to at least 1 and y to 1..10000.
        /// </summary>
        private Vector2 m_lsInterval;

        #endregion Private Fields

        #region Public Fields

        public Timeline m_timeline;
        public LSKeyManager m_keyManager;
        public LSIntervalManager m_intervalManager;

        /// <summary>
        /// Redraw request flag: Update renders once and clears it, so several edits in one frame
        /// cost a single render.
        /// </summary>
        public bool m_drawEnable;

        #endregion Public Fields

        #region Private Properties

        /// <summary>
        /// Non-negative heights are raised to at least 1, so row-height divisions never divide by
        /// zero, while negative values pass through: 0 gives 1, 26 gives 26, -1 gives -1.
        /// </summary>
        private float FixedHeight
        {
            get
            {
                if (m_lsFixedHeight >= 0)
                {
                    return Mathf.Max(1, m_lsFixedHeight);
                }

                return m_lsFixedHeight;
            }
        }

        #endregion Private Properties

        #region Public Properties

        public Dopesheet.DsAnimationClip Clip
        {
            get
            {
                if (m_lsDopesheet == null)
                {
                    return null;
                }
                return m_lsDopesheet.Clip;
            }
            set
            {
                if (m_lsDopesheet == null)
                {
                    return;
                }
                // Moves the Modified subscription from the old clip to the new one, so only the
                // current clip calls OnClipModified.
                if (m_lsDopesheet.Clip != null)
                {
                    m_lsDopesheet.Clip.Modified -= OnClipModified;
                }
                m_lsDopesheet.Clip = value;
                if (m_lsDopesheet.Clip != null)
                {
                    m_lsDopesheet.Clip.Modified += OnClipModified;
                }
                if (m_lsDopesheet.Clip == null)
                {
                    return;
                }
                // Last column index, e.g. 61 columns give 60.
                float count = m_lsDopesheet.Clip.ColsCount - 1;

                // x = log base S of S*count/(V*S), which is log_S(count/V). With V=12, S=5 and
                // count=60 this is log5(5) = 1.
                m_lsInterval.x = Mathf.Log(
                    m_lsTimelineGridParams.VertLinesSecondary * count /
                    (m_lsTimelineGridParams.VertLines * m_lsTimelineGridParams.VertLinesSecondary),
                    m_lsTimelineGridParams.VertLinesSecondary);

                // A zero delta only applies ChangeInterval's clamping and renders if the clamped
                // value differs.
                ChangeInterval(Vector2.zero);
            }
        }

        /// <summary>
        /// The grid has one more horizontal line than rows, so HorLines 4 means 3 rows and setting
        /// 3 stores HorLines 4.
        /// </summary>
        public int VisibleRowsCount
        {
            get
            {
                return m_lsTimelineGridParams.HorLines - 1;
            }
            set
            {
                if (m_lsTimelineGridParams == null)
                {
                    CreateDefaultTimelineGridParams();
                }
                m_lsTimelineGridParams.HorLines = value + 1;
                SetTimelineGridParameters();
                // Flags a redraw and, once the scroll rect exists, resizes the content to the new
                // row count.
                m_drawEnable = true;
                if (m_lsScrollRect != null)
                {
                    OnRectTransformChanged();
                }
            }
        }

        #endregion Public Properties

        #region Private variable

        /// <summary>
        /// When true and FixedHeight is positive, RenderGraphics snaps the vertical scroll position
        /// to whole rows.
        /// </summary>
        private bool m_lsVirtualizingTreeViewVerticalScrollStyle;

        #endregion Private variable

        #region MonoBehaviour

        protected override void OnEnable()
        {
            base.OnEnable();
            // Runs on every enable, so the zoom is reset to (1,1) and row snapping turned back on
            // each time.
            m_drawEnable = false;
            m_lsVirtualizingTreeViewVerticalScrollStyle = true;
            m_lsInterval = Vector2.one;
        }

        /// <summary>
        /// The swimlines are the timeline's rows, intervals on row 0 and keys on row 1, and give the
        /// managers their item lists. A missing child only logs an error, and Awake carries on.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            LSIntervalsSwimline interval = new LSIntervalsSwimline(false);
            LSKeysSwimline keys = new LSKeysSwimline();
            m_timeline = new Timeline(60f, 60f);
            m_timeline.AddTrack(interval);
            m_timeline.AddTrack(keys);
            // Must be set before the defaults are created below, because
            // CreateDefaultTimelineGridParams copies FixedHeight at that moment.
            m_lsFixedHeight = 26;
            m_lsDopesheet = GetComponentInChildren<Dopesheet>(true);
            if (!m_lsDopesheet) Debug.LogError("lsDopeSheet Script not found");

            m_keyManager = GetComponentInChildren<LSKeyManager>(true);
            if (!m_keyManager) Debug.LogError("LSKeyManager Script not found"); else m_keyManager.Keys = keys.m_items;

            m_intervalManager = GetComponentInChildren<LSIntervalManager>(true);
            if (!m_intervalManager) Debug.LogError("LSKeyManager Script not found"); else m_intervalManager.Intervals = interval.m_items;

            m_lsScrollRect = GetComponentInChildren<ScrollRect>(true);
            if (!m_lsScrollRect) Debug.LogError("lsScrollRect Script not found");
            m_lsOutput = GetComponentInChildren<RawImage>(true);
            if (!m_lsOutput) Debug.LogError("lsOutput Script not found");

            // Adds the input component only when absent, so one already on the object is not
            // duplicated.
            if (GetComponent<LSTimelineControlInput>() == null)
            {
                gameObject.AddComponent<LSTimelineControlInput>();
            }

            if (m_lsTimelineGridParams == null)
            {
                CreateDefaultTimelineGridParams();
                // HorLines 1 means zero rows until VisibleRowsCount is set; HorLinesSecondary 2 is
                // the base RenderGraphics raises interval.y to.
                m_lsTimelineGridParams.HorLines = 1;
                m_lsTimelineGridParams.HorLinesSecondary = 2;
            }

            // Camera lookup and label creation are deferred to the end of the frame.
            StartCoroutine(InitBuffer());
        }

        private System.Collections.IEnumerator InitBuffer()
        {
            yield return new WaitForEndOfFrame();

            // GameObject.Find matches by name and only finds active objects.
            GameObject l_cameraGo = GameObject.Find("TimelineGraphicsCamera");
            Canvas l_canvas = gameObject.GetComponentInParent<Canvas>();
            if (l_cameraGo)
            {
                m_lsCamera = l_cameraGo.GetComponent<Camera>();
                m_lsRtCamera = l_cameraGo.GetComponent<RenderTextureCamera>();
            }
            else
            {
                Debug.LogError("TimelineGraphicsCamera GameObject not found");
            }

            GameObject l_textLabel = Instantiate(m_textLabel, l_canvas.transform);

            // SetTimeline later clears the texts of this label, so it needs InitBuffer to have
            // finished.
            m_intervalManager.m_timelineLabel = l_textLabel.GetComponentInChildren<LSTimelineLabel>();
            RenderGraphics();
            // Scrolling is subscribed last, after the first render.
            Subscribe();
        }

        private void Subscribe()
        {
            // This first listener replaces itself on the first scroll event; see
            // OnInitScrollRectValueChanged.
            m_lsScrollRect.onValueChanged.AddListener(OnInitScrollRectValueChanged);
        }

        public void Init()
        {
            base.Init();
            // Moves to sample 0, then sets x to the upper bound ChangeInterval allows and y to 1.
            SetSample(0);
            m_lsInterval = new Vector2(Mathf.Log(ResizeClip(Clip.TotalSample), m_lsTimelineGridParams.VertLinesSecondary), 1f);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            m_lsScrollRect.onValueChanged.RemoveListener(OnInitScrollRectValueChanged);

            if (m_lsCamera != null)
            {
                // Destroys the whole camera GameObject found in InitBuffer, not just the Camera
                // component.
                Destroy(m_lsCamera.gameObject);
            }

            if (m_lsDopesheet.Clip != null)
            {
                BeginRefresh();
            }
        }

        public void SetTimeline(Timeline p_timeline, LSKeysSwimline p_keys, LSIntervalsSwimline p_intervals)
        {
            // Destroys every TimelineText under the label root and empties the label map, so
            // labels from the previous timeline do not remain.
            m_intervalManager.m_timelineLabel.m_textRoot.GetComponentsInChildren<TimelineText>().ToList().ForEach(p_text => Destroy(p_text.gameObject));
            m_intervalManager.m_timelineLabel.LabelDictionary.Clear();
            // Needs a non-null Clip, because UnselectAll reads its selection.
            UnselectAll();
            m_timeline = p_timeline;
            m_keyManager.Keys = p_keys.m_items;
            m_intervalManager.Intervals = p_intervals.m_items;
            // Existing keyframes are removed before each key of the new list is added back through
            // the key manager, so old keys do not linger.
            RemoveAllKeyframes();
            m_keyManager.Keys.ForEach(p_k => m_keyManager.AddKey(p_k));
            m_drawEnable = true;
        }

        #endregion MonoBehaviour

        #region PrivateMethods

        private void OnInitScrollRectValueChanged(Vector2 p_value)
        {
            // The first value change only swaps listeners and does not render; every later change
            // renders.
            m_lsScrollRect.onValueChanged.RemoveListener(OnInitScrollRectValueChanged);
            m_lsScrollRect.onValueChanged.AddListener(OnScrollRectValueChanged);
        }

        private void OnScrollRectValueChanged(Vector2 p_value)
        {
            RenderGraphics();
        }

        private void Update()
        {
            if (!Application.isPlaying)
            {
                return;
            }
            // A resized render texture forces a redraw in the same frame.
            if (m_lsRtCamera)
            {
                if (m_lsRtCamera.TryResizeRenderTexture(false))
                {
                    m_drawEnable = true;
                }
            }
            if (m_drawEnable)
            {
                RenderGraphics();
                m_drawEnable = false;
            }
            if (m_lsDopesheet.Clip != null && m_lsDopesheet.Clip.SelectedKeyframes.Any())
            {
                if (Input.GetKey(KeyCode.RightShift) || Input.GetKey(KeyCode.LeftShift))
                {
                    if (Input.GetKeyDown(KeyCode.LeftArrow))
                    {
                    }
                    else if (Input.GetKeyDown(KeyCode.RightArrow))
                    {
                    }
                }
            }
        }

        /// <summary>
        /// p_coord.x is a column and p_coord.y a visible row. The visible row is mapped to the
        /// clip's row index, then the search widens by one column per step, checking left before
        /// right. With col 10, range 2 and keys at 8 and 12, step 2 returns 8. The result stores
        /// the real row index. On failure it returns false and p_result stays p_coord.
        /// </summary>
        private bool TryGetKeyframeWithinRange(Vector2Int p_coord, int p_maxRange, out Vector2Int p_result)
        {
            p_result = p_coord;
            int i = 0;
            int row = p_coord.y;
            int col = p_coord.x;
            Dopesheet.DsRow dsRow = Clip.GetRowByVisibleIndex(row);
            if (dsRow != null)
            {
                row = dsRow.Index;

                while (i <= p_maxRange)
                {
                    if (Clip.HasKeyframe(row, col - i))
                    {
                        p_result = new Vector2Int(col - i, row);
                        return true;
                    }

                    if (Clip.HasKeyframe(row, col + i))
                    {
                        p_result = new Vector2Int(col + i, row);
                        return true;
                    }

                    i++;
                }
            }

            return false;
        }

        public void UnselectAll()
        {
            Dopesheet.DsAnimationClip clip = Clip;
            // The selection is copied to an array before it is passed to UnselectKeyframes.
            clip.UnselectKeyframes(clip.SelectedKeyframes.ToArray());
            m_drawEnable = true;
        }

        /// <summary>
        /// Selects every existing, not yet selected keyframe in the inclusive rectangle in a single
        /// SelectKeyframes call.
        /// </summary>
        private void Select(Vector2Int p_min, Vector2Int p_max)
        {
            Dopesheet.DsAnimationClip clip = Clip;
            int rows = clip.RowsCount;
            int cols = clip.ColsCount;
            // Only columns are clamped, to 0..cols-1: with 61 columns, x from -3 to 100 becomes 0
            // to 60. Rows are used as given.
            p_max.x = Mathf.Min(p_max.x, cols - 1);
            p_min.x = Mathf.Max(p_min.x, 0);
            List<Dopesheet.DsKeyframe> keyframesToSelect = new List<Dopesheet.DsKeyframe>();
            for (int i = p_min.y; i <= p_max.y; ++i)
            {
                for (int j = p_min.x; j <= p_max.x; ++j)
                {
                    if (!clip.IsSelected(i, j))
                    {
                        Dopesheet.DsKeyframe kf = clip.GetKeyframe(i, j);
                        if (kf != null)
                        {
                            keyframesToSelect.Add(kf);
                            Debug.Log(kf.Col);
                        }
                    }
                }
            }
            clip.SelectKeyframes(keyframesToSelect.ToArray());
            m_drawEnable = true;
        }

        private void CreateDefaultTimelineGridParams()
        {
            // VertLines 12 and VertLinesSecondary 5 feed the logarithms in Clip and
            // ChangeInterval. FixedHeight is copied as a value, so later changes to
            // m_lsFixedHeight are not seen here.
            m_lsTimelineGridParams = new TimelineGridParameters
            {
                VertLines = 12,
                VertLinesSecondary = 5,
                LineColor = new Color(1f, 1f, 1f, 0.1f),
                FixedHeight = FixedHeight,
            };
        }

        private void SetTimelineGridParameters()
        {
        }

        /// <summary>
        /// A positive delta lowers the exponents. If ResizeClip returned 125, the upper bound of x
        /// would be log5(125) = 3, so x = 2 with delta.x = -2 gives 4, which is clamped to 3. On a
        /// change it renders now and also flags Update to render again.
        /// </summary>
        public void ChangeInterval(Vector2 p_delta)
        {
            Vector2 interval = m_lsInterval - p_delta;
            float ratio = m_lsScrollRect.viewport.rect.width / m_lsTimelineGridParams.VertLines;

            interval.x = Mathf.Clamp(interval.x, 1, Mathf.Log(ResizeClip(Clip.TotalSample), m_lsTimelineGridParams.VertLinesSecondary));
            interval.y = Mathf.Clamp(interval.y, 1, 10000);

            if (interval != m_lsInterval)
            {
                m_lsInterval = interval;
                m_drawEnable = true;
                RenderGraphics();
            }
        }

        private void OnRectTransformChanged()
        {
            // Output image and content are first sized to the viewport.
            Vector2 size = m_lsScrollRect.viewport.rect.size;
            if (size != m_lsOutput.rectTransform.sizeDelta)
            {
                m_lsOutput.rectTransform.sizeDelta = size;
                m_lsScrollRect.content.sizeDelta = size;
            }

            // With a row height set, the content height becomes height × rows, e.g. 26 × 5 = 130,
            // so the vertical scrollbar spans every row.
            if (m_lsTimelineGridParams.FixedHeight > -1)
            {
                m_lsScrollRect.content.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, m_lsTimelineGridParams.FixedHeight * (m_lsTimelineGridParams.HorLines - 1));
            }
        }

        public void AddRow(bool p_isVisible, bool p_isNew, int p_parentRowIndex, float p_initialValue, AnimationCurve p_curve)
        {
            Dopesheet.DsRow newRow = Clip.AddRow(p_isVisible, p_parentRowIndex, p_initialValue, p_curve);
            newRow.Curve = p_curve;

            // A new row gets keyframes at column 0 and at the last column with the initial value,
            // so its curve covers the whole clip. The curve is then rebuilt at the clip's frame
            // rate.
            if (p_isNew)
            {
                Dopesheet.DsKeyframe first = new Dopesheet.DsKeyframe(newRow, 0, p_initialValue);
                Dopesheet.DsKeyframe last = new Dopesheet.DsKeyframe(newRow, Clip.ColsCount - 1, p_initialValue);
                Clip.AddKeyframes(first, last);

                newRow.RefreshCurve(Clip.FrameRate);
            }

            if (p_isVisible)
            {
                // Only visible rows count toward VisibleRowsCount, and changing it resizes the
                // scroll content.
                VisibleRowsCount++;
            }
        }

        public void RemoveRow(int p_rowIndex)
        {
            Dopesheet.DsAnimationClip clip = Clip;
            bool removed = clip.RemoveRow(p_rowIndex);

            // The visible count drops only when the clip reports that the row was removed.
            if (removed)
            {
                VisibleRowsCount--;
            }
        }

        /// <summary>
        /// p_count must match the number of child rows the clip shows or hides, or VisibleRowsCount
        /// drifts from the clip.
        /// </summary>
        public void Expand(int p_row, int p_count)
        {
            VisibleRowsCount += p_count;
            Clip.Expand(p_row, p_count);
        }

        public void Collapse(int p_row, int p_count)
        {
            VisibleRowsCount -= p_count;
            Clip.Collapse(p_row, p_count);
        }

        private void RenderGraphics()
        {
            Vector2 scrollRectSize = m_lsScrollRect.viewport.rect.size;
            // Height is kept above zero even when the viewport is collapsed.
            scrollRectSize.y = Mathf.Max(scrollRectSize.y, Mathf.Epsilon);

            Vector2 position = new Vector2(m_lsScrollRect.horizontalScrollbar.value, m_lsScrollRect.verticalScrollbar.value);
            if (m_lsVirtualizingTreeViewVerticalScrollStyle && FixedHeight > 0)
            {
                // Row snapping: visibleRowCount is how many rows fit. For example, 130 / 26 gives
                // 5 out of 10 rows. The half-row bias rounds to the nearest row: with position.y
                // 0.5, (1 - 0.5 + 0.05) × 5 = 2.75, rounded to 3. With scrollbar size 0.5,
                // unitRatio = 1 / (10 - 5) = 0.2, so position.y = 1 - 3 × 0.2 = 0.4. When all rows
                // fit, position.y is pinned to 1.
                float visibleRowCount = Mathf.RoundToInt(scrollRectSize.y / FixedHeight);
                float startRow = Mathf.Min(VisibleRowsCount, visibleRowCount);
                if (startRow < VisibleRowsCount)
                {
                    float halfRowRatio = .5f / VisibleRowsCount;
                    int startBottomRow = Mathf.RoundToInt((1 - position.y + halfRowRatio) * Mathf.Max(VisibleRowsCount - startRow, 0));

                    if (Mathf.Approximately(m_lsScrollRect.verticalScrollbar.size, 1.0f))
                    {
                        position.y = 1.0f;
                    }
                    else
                    {
                        float unitRatio = 1 / (VisibleRowsCount - m_lsScrollRect.verticalScrollbar.size * VisibleRowsCount);
                        position.y = 1 - startBottomRow * unitRatio;
                    }
                }
                else
                {
                    position.y = 1;
                }
            }

            Vector2 size = new Vector2(m_lsScrollRect.horizontalScrollbar.size, m_lsScrollRect.verticalScrollbar.size);

            Vector2 contentSize = m_lsScrollRect.content.sizeDelta;
            contentSize.y = Mathf.Max(contentSize.y, Mathf.Epsilon);

            Vector2 interval = m_lsInterval;
            // Turns the stored exponents back into interval sizes, e.g. 5 to the power 1 = 5.
            interval.x = Mathf.Pow(m_lsTimelineGridParams.VertLinesSecondary, interval.x);
            interval.y = Mathf.Pow(m_lsTimelineGridParams.HorLinesSecondary, interval.y);

            if (m_lsCamera)
            {
                // The camera is left disabled between calls, so it draws only when RenderGraphics
                // runs.
                m_lsCamera.enabled = true;

                m_lsCamera.Render();

                m_lsCamera.enabled = false;
            }
        }

        public void RemoveSelectedKeyframes()
        {
            Debug.Log("RemoveSelectedKeyFrames() called.");
            BeginRefresh();
            List<Dopesheet.DsKeyframe> selectedKeyframes = Clip.SelectedKeyframes.ToList();
            // Flat index row × ColsCount + col gives each cell a unique key: row 2, col 5 with 61
            // columns gives 127.
            int GetKeyframeIndex(Dopesheet.DsKeyframe p_kf) => p_kf.Row.Index * Clip.ColsCount + p_kf.Col;
            HashSet<int> selectedKeyframesSet = new HashSet<int>(selectedKeyframes.Select(GetKeyframeIndex));

            List<Dopesheet.DsKeyframe> keyframesToUnselect = new List<Dopesheet.DsKeyframe>();
            // Walks backwards so RemoveAt does not shift entries not yet visited. A selected
            // parent keyframe is kept (unselected, not removed) when any child row has an
            // unselected keyframe in the same column.
            for (int iKf = selectedKeyframes.Count - 1; iKf >= 0; iKf--)
            {
                Dopesheet.DsKeyframe kf = selectedKeyframes[iKf];
                if (kf.Row.Children != null)
                {
                    foreach (Dopesheet.DsRow child in kf.Row.Children)
                    {
                        Dopesheet.DsKeyframe childKf = Clip.GetKeyframe(child.Index, kf.Col);
                        if (childKf != null && !selectedKeyframesSet.Contains(GetKeyframeIndex(childKf)))
                        {
                            selectedKeyframes.RemoveAt(iKf);
                            keyframesToUnselect.Add(kf);
                            break;
                        }
                    }
                }
            }

            if (keyframesToUnselect.Count > 0)
            {
                // If any keyframe was kept, the row-0 keyframe still in the selection is also kept
                // and unselected.
                Dopesheet.DsKeyframe firstKf = selectedKeyframes.FirstOrDefault(p_kf => p_kf.Row.Index == 0);
                if (firstKf != null && !keyframesToUnselect.Contains(firstKf))
                {
                    keyframesToUnselect.Add(firstKf);
                    selectedKeyframes.Remove(firstKf);
                }

                Clip.UnselectKeyframes(keyframesToUnselect.ToArray());
            }
           
            // The keyframes left in the selection are removed, then the clip is refreshed and a
            // redraw flagged.
            Clip.RemoveKeyframes(true, selectedKeyframes.ToArray());
            Clip.Refresh(true, true, true);
            m_drawEnable = true;
        }

        public void RemoveAllKeyframes()
        {
            // Works through the key manager's Dopesheet rather than m_lsDopesheet, removing one
            // keyframe per call.
            foreach(Dopesheet.DsKeyframe l_kf in m_keyManager.Dopesheet.Clip.Keyframes)
            {
                m_keyManager.Dopesheet.Clip.RemoveKeyframes(true, l_kf);
            }
        }

        #endregion PrivateMethods
    }
}
