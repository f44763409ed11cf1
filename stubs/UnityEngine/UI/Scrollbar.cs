// Stand-in for Unity's UI package: Scrollbar, a position from 0 to 1 with a handle size; value raises onValueChanged.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Scrollbar : Selectable
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }

        [System.Serializable]
        public class ScrollEvent : UnityEvent<float> { }

        [SerializeField] private float m_Value, m_Size = 0.2f;
        public RectTransform handleRect;
        public Direction direction { get; set; }
        public int numberOfSteps { get; set; }
        public ScrollEvent onValueChanged { get; set; } = new ScrollEvent();
        public float size { get { return m_Size; } set { m_Size = Mathf.Clamp01(value); } }
        public float value { get { return m_Value; } set { Set(value, true); } }
        public void SetValueWithoutNotify(float input) { Set(input, false); }

        private void Set(float input, bool sendCallback)
        {
            float v = Mathf.Clamp01(input);
            if (numberOfSteps > 1) v = Mathf.Round(v * (numberOfSteps - 1)) / (numberOfSteps - 1);
            if (m_Value == v) return;
            // Unlike Unity, which also repositions the handle, a value change here updates no
            // handleRect.
            m_Value = v;
            if (sendCallback) onValueChanged.Invoke(v);
        }
    }
}
