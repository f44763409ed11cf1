/*
 * Binds a TextMeshPro input field to a string property editor: the base class pushes values in
 * through SetInputField, and a finished edit goes back through SetValue and then EndEdit.
 */
using Battlehub.RTEditor;
using TMPro;
using UnityEngine;

namespace GARTATRO.RuntimeEditor
{
    /// <summary>Edits a string member of the inspected objects; the text is written on end edit.</summary>
    public class StringEditor : PropertyEditor<string>
    {
        [SerializeField] protected TMP_InputField m_input;

        public TMP_InputField Input => m_input;

        protected virtual void Awake()
        {
            // Without an input field assigned, no listener is added and the editor never writes a
            // value.
            if (m_input != null) m_input.onEndEdit.AddListener(OnEndEdit);
        }

        protected virtual void OnEndEdit(string p_text)
        {
            SetValue(p_text);
            EndEdit(true);
        }

        protected override void SetInputField(string p_value)
        {
            if (m_input != null) m_input.SetTextWithoutNotify(HasMixedValues() ? "-" : p_value);
        }

        public override void SetState(bool p_isInteractable)
        {
            base.SetState(p_isInteractable);
            if (m_input != null) m_input.interactable = p_isInteractable;
        }
    }
}
