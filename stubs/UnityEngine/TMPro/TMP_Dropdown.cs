// Stand-in for TextMesh Pro: TMP_Dropdown, a choice among options; value raises onValueChanged.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Dropdown : Selectable, IPointerClickHandler, ISubmitHandler, ICancelHandler
    {
        [System.Serializable]
        public class OptionData
        {
            public string text { get; set; }
            public Sprite image { get; set; }
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
            public OptionData(Sprite image) { this.image = image; }
            public OptionData(string text, Sprite image) { this.text = text; this.image = image; }
        }

        [System.Serializable]
        public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] private int m_Value;
        private List<OptionData> m_Options = new List<OptionData>();
        public TMP_Text captionText;
        public Image captionImage;
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();
        public bool IsExpanded { get; private set; }

        public List<OptionData> options { get { return m_Options; } set { m_Options = value; RefreshShownValue(); } }
        public int value { get { return m_Value; } set { Set(value, true); } }
        public void SetValueWithoutNotify(int input) { Set(input, false); }

        private void Set(int value, bool sendCallback)
        {
            // With no options this sets the value to 0, whereas TextMesh Pro leaves the value
            // unchanged when the list is empty.
            value = m_Options.Count == 0 ? 0 : Mathf.Clamp(value, 0, m_Options.Count - 1);
            if (m_Value == value) return;
            m_Value = value;
            RefreshShownValue();
            if (sendCallback) onValueChanged.Invoke(m_Value);
        }

        public void RefreshShownValue()
        {
            var data = m_Value >= 0 && m_Value < m_Options.Count ? m_Options[m_Value] : null;
            if (captionText != null) captionText.text = data?.text ?? string.Empty;
            if (captionImage != null) captionImage.sprite = data?.image;
        }

        public void AddOptions(List<OptionData> options) { m_Options.AddRange(options); RefreshShownValue(); }
        public void AddOptions(List<string> options) { AddOptions(options.Select(o => new OptionData(o)).ToList()); }
        public void AddOptions(List<Sprite> options) { AddOptions(options.Select(o => new OptionData(o)).ToList()); }
        public void ClearOptions() { m_Options.Clear(); m_Value = 0; RefreshShownValue(); }
        private GameObject m_Blocker;
        /// <summary>
        /// Only the blocker is made and no list of items is built, so an option can be chosen only
        /// through value or SetValueWithoutNotify.
        /// </summary>
        public void Show() { if (IsActive() && IsInteractable() && !IsExpanded) { IsExpanded = true; m_Blocker = CreateBlocker(GetComponentInParent<Canvas>()); } }
        public void Hide() { IsExpanded = false; if (m_Blocker != null) Destroy(m_Blocker); m_Blocker = null; }
        // The full-screen object under the open list that closes it when clicked.
        protected virtual GameObject CreateBlocker(Canvas rootCanvas)
        {
            var blocker = new GameObject("Blocker", typeof(RectTransform));
            if (rootCanvas != null) blocker.transform.SetParent(rootCanvas.transform, false);
            return blocker;
        }

        public virtual void OnPointerClick(PointerEventData eventData) { Show(); }
        public virtual void OnSubmit(BaseEventData eventData) { Show(); }
        public virtual void OnCancel(BaseEventData eventData) { Hide(); }
    }
}
