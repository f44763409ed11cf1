/*
 * Binds a text input to a float property: when editing ends, the text is parsed, a number is
 * written and the edit committed, and any other text reloads the current value; mixed target
 * values show as "-".
 */
using Battlehub.RTEditor;
using System.Globalization;
using TMPro;
using UnityEngine;

namespace GARTATRO.RuntimeEditor
{
    /// <summary>Edits a float member of the inspected objects; a typed number is written on end edit.</summary>
    public class FloatEditor : PropertyEditor<float>
    {
        [SerializeField] protected TMP_InputField m_input;

        protected virtual void Awake()
        {
            if (m_input != null) m_input.onEndEdit.AddListener(OnEndEdit);
        }

        protected virtual void OnEndEdit(string p_text)
        {
            // Invariant culture is used both ways, so "2.5" parses on any locale while "2,5" fails
            // and reloads.
            if (float.TryParse(p_text, NumberStyles.Float, CultureInfo.InvariantCulture, out float l_value))
            {
                SetValue(l_value);
                EndEdit(true);
            }
            else
            {
                // A "-" left over from mixed values fails to parse, so it reloads rather than
                // writing.
                Reload();
            }
        }

        protected override void SetInputField(float p_value)
        {
            if (m_input != null) m_input.SetTextWithoutNotify(HasMixedValues() ? "-" : p_value.ToString(CultureInfo.InvariantCulture));
        }

        public override void SetState(bool p_isInteractable)
        {
            base.SetState(p_isInteractable);
            if (m_input != null) m_input.interactable = p_isInteractable;
        }
    }
}
