// Stand-in for the Unity engine: RectTransform, a Transform with a rectangle laid out in its parent's rectangle.
using System;

namespace UnityEngine
{
    public class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }
        public enum Edge { Left, Right, Top, Bottom }

        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        /// <summary>
        /// Stored apart from localPosition here, so setting it moves neither the transform nor the
        /// world corners, unlike Unity, where it moves localPosition.
        /// </summary>
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector3 anchoredPosition3D
        {
            get { return new Vector3(anchoredPosition.x, anchoredPosition.y, localPosition.z); }
            // The z of the value is dropped in this stub, unlike Unity, which writes it to
            // localPosition.z.
            set { anchoredPosition = new Vector2(value.x, value.y); }
        }

        /// <summary>The size follows the parent's rectangle between the anchors, plus sizeDelta.</summary>
        private Vector2 ParentSize => parent is RectTransform p ? p.rect.size : Vector2.zero;

        public Rect rect
        {
            get
            {
                Vector2 size = ParentSize;
                size = new Vector2(size.x * (anchorMax.x - anchorMin.x) + sizeDelta.x, size.y * (anchorMax.y - anchorMin.y) + sizeDelta.y);
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        public Vector2 offsetMin
        {
            get { return anchoredPosition - Vector2.Scale(sizeDelta, pivot); }
            set
            {
                Vector2 offset = value - offsetMin;
                sizeDelta -= offset;
                anchoredPosition += Vector2.Scale(offset, Vector2.one - pivot);
            }
        }

        public Vector2 offsetMax
        {
            get { return anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot); }
            set
            {
                Vector2 offset = value - offsetMax;
                sizeDelta += offset;
                anchoredPosition += Vector2.Scale(offset, pivot);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Vector2 parentSize = ParentSize, delta = sizeDelta;
            int i = (int)axis;
            delta[i] = size - parentSize[i] * (anchorMax[i] - anchorMin[i]);
            sizeDelta = delta;
        }

        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            int axis = edge == Edge.Top || edge == Edge.Bottom ? 1 : 0;
            bool end = edge == Edge.Top || edge == Edge.Right;
            Vector2 min = anchorMin, max = anchorMax, position = anchoredPosition, delta = sizeDelta;
            min[axis] = max[axis] = end ? 1 : 0;
            delta[axis] = size;
            position[axis] = end ? -inset - size * (1 - pivot[axis]) : inset + size * pivot[axis];
            anchorMin = min; anchorMax = max; anchoredPosition = position; sizeDelta = delta;
        }

        /// <summary>
        /// A null or short array throws here, unlike Unity, which logs an error and returns.
        /// </summary>
        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            Rect r = rect;
            fourCornersArray[0] = new Vector3(r.xMin, r.yMin);
            fourCornersArray[1] = new Vector3(r.xMin, r.yMax);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax);
            fourCornersArray[3] = new Vector3(r.xMax, r.yMin);
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            GetLocalCorners(fourCornersArray);
            for (int i = 0; i < 4; i++) fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
        }

        public void ForceUpdateRectTransforms() { }
    }
}
