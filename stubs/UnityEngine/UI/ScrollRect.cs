// Stand-in for Unity's UI package: ScrollRect, which moves its content inside a viewport.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour, IScrollHandler
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        public enum ScrollbarVisibility { Permanent, AutoHide, AutoHideAndExpandViewport }

        [System.Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] private RectTransform m_Content, m_Viewport;
        public RectTransform content { get { return m_Content; } set { m_Content = value; } }
        public RectTransform viewport { get { return m_Viewport; } set { m_Viewport = value; } }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public MovementType movementType { get; set; } = MovementType.Elastic;
        public bool inertia { get; set; } = true;
        public float scrollSensitivity { get; set; } = 1f;
        public Scrollbar horizontalScrollbar { get; set; }
        public Scrollbar verticalScrollbar { get; set; }
        /// <summary>
        /// Nothing moves the content by velocity here, so inertia and elastic return have no
        /// effect, whereas Unity's ScrollRect applies them every frame.
        /// </summary>
        public Vector2 velocity { get; set; }
        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();

        private RectTransform ViewRect => m_Viewport != null ? m_Viewport : (RectTransform)transform;

        /// <summary>0 to 1 along each axis: where the content's hidden part is scrolled to.</summary>
        public Vector2 normalizedPosition
        {
            get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
            set { SetNormalizedPosition(value.x, 0); SetNormalizedPosition(value.y, 1); }
        }

        public float horizontalNormalizedPosition { get { return GetNormalizedPosition(0); } set { SetNormalizedPosition(value, 0); } }
        public float verticalNormalizedPosition { get { return GetNormalizedPosition(1); } set { SetNormalizedPosition(value, 1); } }

        private float Hidden(int axis) { return m_Content == null ? 0f : m_Content.rect.size[axis] - ViewRect.rect.size[axis]; }

        private float GetNormalizedPosition(int axis)
        {
            float hidden = Hidden(axis);
            if (hidden <= 0f) return 0f;
            float offset = m_Content.anchoredPosition[axis];
            return axis == 0 ? Mathf.Clamp01(-offset / hidden) : Mathf.Clamp01(1f - offset / hidden);
        }

        private void SetNormalizedPosition(float value, int axis)
        {
            if (m_Content == null) return;
            float hidden = Mathf.Max(0f, Hidden(axis));
            Vector2 position = m_Content.anchoredPosition;
            float target = axis == 0 ? -value * hidden : (1f - value) * hidden;
            if (Mathf.Approximately(position[axis], target)) return;
            position[axis] = target;
            m_Content.anchoredPosition = position;
            onValueChanged.Invoke(normalizedPosition);
        }

        public void StopMovement() { velocity = Vector2.zero; }

        /// <summary>
        /// Moves the content by the scaled delta with no limit, whereas Unity also clamps it to the
        /// viewport when movementType is Clamped and, for a vertical-only view, turns a wider
        /// horizontal scroll into vertical.
        /// </summary>
        public virtual void OnScroll(PointerEventData data)
        {
            if (!IsActive() || m_Content == null) return;
            Vector2 position = m_Content.anchoredPosition, delta = data.scrollDelta * scrollSensitivity;
            if (vertical) position.y -= delta.y;
            if (horizontal) position.x += delta.x;
            m_Content.anchoredPosition = position;
            onValueChanged.Invoke(normalizedPosition);
        }
    }
}
