// Stand-in for Unity's UI package: InputField, an editable text; setting text raises onValueChanged,
// ending the edit raises onEndEdit.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class InputField : Selectable, ISubmitHandler
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }

        [System.Serializable] public class SubmitEvent : UnityEvent<string> { }
        [System.Serializable] public class EndEditEvent : UnityEvent<string> { }
        [System.Serializable] public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] protected Text m_TextComponent;
        [SerializeField] protected Graphic m_Placeholder;
        private bool m_Focused;

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public EndEditEvent onEndEdit { get; set; } = new EndEditEvent();
        public SubmitEvent onSubmit { get; set; } = new SubmitEvent();
        public ContentType contentType { get; set; }
        public LineType lineType { get; set; }
        public int characterLimit { get; set; }
        public bool readOnly { get; set; }
        public int caretPosition { get; set; }
        public Text textComponent { get { return m_TextComponent; } set { m_TextComponent = value; } }
        public Graphic placeholder { get { return m_Placeholder; } set { m_Placeholder = value; } }
        public bool isFocused => m_Focused;
        public bool multiLine => lineType != LineType.SingleLine;

        public string text { get { return m_Text; } set { SetText(value, true); } }
        public void SetTextWithoutNotify(string input) { SetText(input, false); }

        private void SetText(string value, bool sendCallback)
        {
            value = value ?? string.Empty;
            // Only characterLimit trims the text here, and contentType checks nothing, whereas
            // Unity validates the characters for non-standard content types.
            if (characterLimit > 0 && value.Length > characterLimit) value = value.Substring(0, characterLimit);
            if (m_Text == value) return;
            m_Text = value;
            if (m_TextComponent != null) m_TextComponent.text = value;
            if (sendCallback) onValueChanged.Invoke(m_Text);
        }

        public void ActivateInputField() { if (IsInteractable()) m_Focused = true; }

        public void DeactivateInputField()
        {
            if (!m_Focused) return;
            m_Focused = false;
            onEndEdit.Invoke(m_Text);
        }

        public override void OnSelect(BaseEventData eventData) { base.OnSelect(eventData); ActivateInputField(); }
        public override void OnDeselect(BaseEventData eventData) { DeactivateInputField(); base.OnDeselect(eventData); }
        /// <summary>
        /// Raises onSubmit and ends the edit, whereas Unity's OnSubmit only focuses the field when
        /// it is not already focused.
        /// </summary>
        public virtual void OnSubmit(BaseEventData eventData) { if (!IsActive() || !IsInteractable()) return; onSubmit.Invoke(m_Text); DeactivateInputField(); }
    }
}
