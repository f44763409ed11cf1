using Battlehub.RTEditor;
using UnityEngine;
using UnityEngine.EventSystems;

namespace GARTATRO.RuntimeEditor
{
    /// <summary>
    /// The pointer over the timeline: turns a press into the cell (column = frame, row = visible track) under
    /// it, moves the current sample there, and reports drags as whole-column deltas. A column is one secondary
    /// line of the grid, a row FixedHeight high.
    /// </summary>
    public class TimelinePointer : MonoBehaviour, IPointerDownHandler, IDragHandler, IEndDragHandler
    {
        public class PointerArgs
        {
            public int Col;
            public int Row;
            public int Range;
        }

        public event TimelinePointerEvent<PointerArgs> PointerDown;
        public event TimelinePointerEvent<int> SampleChanged;
        public event TimelinePointerEvent<int> Drag;
        public event TimelinePointerEvent Drop;

        [SerializeField] private int m_range = 2;

        private TimelineGridParameters m_parameters;
        private Vector2 m_viewportSize;
        private Vector2 m_contentSize;
        private Vector2 m_normalizedOffset;
        private Vector2 m_interval = Vector2.one;
        private int m_sample;
        private int m_dragCol;

        public int Range => m_range;

        public bool IsDragInProgress { get; set; }

        /// <summary>The width of one sample's column, and the samples of the record (0: no limit).</summary>
        public float ColumnWidth { get; set; }
        public int SampleCount { get; set; }

        public int GetSample() => m_sample;

        /// <summary>The sample is held to the record's samples when their count is set.</summary>
        public void SetSample(int p_sample)
        {
            if (SampleCount > 0) p_sample = Mathf.Clamp(p_sample, 0, SampleCount - 1);
            if (p_sample == m_sample) return;
            m_sample = p_sample;
            SampleChanged?.Invoke(p_sample);
        }

        public void SetSampleWithoutNotify(int p_sample) => m_sample = p_sample;

        public void SetGridParameters(TimelineGridParameters p_parameters) => m_parameters = p_parameters;

        public void UpdateGraphics(Vector2 p_viewportSize, Vector2 p_contentSize, Vector2 p_normalizedOffset, Vector2 p_normalizedSize, Vector2 p_interval)
        {
            m_viewportSize = p_viewportSize;
            m_contentSize = p_contentSize;
            m_normalizedOffset = p_normalizedOffset;
            m_interval = p_interval;
        }

        private float ColumnsCount => m_parameters == null ? 0 : m_parameters.VertLines * Mathf.Max(1, m_interval.x);

        /// <summary>
        /// The local point is taken from the rect's top-left corner and shifted by the scroll. A column snaps to
        /// the nearest line, or in square mode to the cell the point is in. Outside the grid the answer is false
        /// unless clamp holds it to the edges.
        /// </summary>
        public bool GetKeyframeCoordinate(Vector2 p_localPoint, bool clamp, bool squareMode, out Vector2Int p_coord)
        {
            p_coord = Vector2Int.zero;
            float columns = ColumnsCount;
            if (columns <= 0 || m_contentSize.x <= 0) return false;
            Rect rect = ((RectTransform)transform).rect;
            float x = p_localPoint.x - rect.xMin + Mathf.Max(0, m_contentSize.x - m_viewportSize.x) * m_normalizedOffset.x;
            float y = rect.yMax - p_localPoint.y + Mathf.Max(0, m_contentSize.y - m_viewportSize.y) * (1 - m_normalizedOffset.y);
            float colWidth = m_contentSize.x / columns;
            float rowHeight = m_parameters.FixedHeight > 0 ? m_parameters.FixedHeight : 1;
            int col = squareMode ? Mathf.FloorToInt(x / colWidth) : Mathf.RoundToInt(x / colWidth);
            int row = Mathf.FloorToInt(y / rowHeight);
            int lastCol = Mathf.RoundToInt(columns);
            bool inside = col >= 0 && col <= lastCol && row >= 0;
            if (clamp)
            {
                col = Mathf.Clamp(col, 0, lastCol);
                row = Mathf.Max(0, row);
            }
            p_coord = new Vector2Int(col, row);
            return inside || clamp;
        }

        private bool ToCell(PointerEventData p_eventData, out Vector2Int p_coord)
        {
            Vector3 local = transform.InverseTransformPoint(p_eventData.position);
            return GetKeyframeCoordinate(local, true, false, out p_coord);
        }

        public void OnPointerDown(PointerEventData p_eventData)
        {
            if (!ToCell(p_eventData, out Vector2Int coord)) return;
            IsDragInProgress = true;
            m_dragCol = coord.x;
            PointerDown?.Invoke(new PointerArgs { Col = coord.x, Row = coord.y, Range = m_range });
            SetSample(coord.x);
        }

        public void OnDrag(PointerEventData p_eventData)
        {
            if (!IsDragInProgress || !ToCell(p_eventData, out Vector2Int coord) || coord.x == m_dragCol) return;
            int delta = coord.x - m_dragCol;
            m_dragCol = coord.x;
            Drag?.Invoke(delta);
            SetSample(coord.x);
        }

        public void OnEndDrag(PointerEventData p_eventData)
        {
            if (!IsDragInProgress) return;
            IsDragInProgress = false;
            Drop?.Invoke();
        }
    }
}
