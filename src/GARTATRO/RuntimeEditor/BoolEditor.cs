/*
 * Binds a Unity Toggle to a bool member. A user click stores the value and ends the edit at once.
 * Values shown from the inspected objects are set without notification, so they do not come back
 * as edits.
 */
using Battlehub.RTEditor;
using UnityEngine;
using UnityEngine.UI;

namespace GARTATRO.RuntimeEditor
{
    /// <summary>Edits a bool member of the inspected objects with a toggle.</summary>
    public class BoolEditor : PropertyEditor<bool>
    {
        [SerializeField] protected Toggle m_input;

        protected virtual void Awake()
        {
            // Every use of m_input checks for null, so an editor with no toggle assigned shows and
            // stores nothing.
            if (m_input != null) m_input.onValueChanged.AddListener(OnValueChanged);
        }

        protected virtual void OnValueChanged(bool p_value)
        {
            SetValue(p_value);
            EndEdit(true);
        }

        protected override void SetInputField(bool p_value)
        {
            if (m_input != null) m_input.SetIsOnWithoutNotify(p_value);
        }

        public override void SetState(bool p_isInteractable)
        {
            base.SetState(p_isInteractable);
            if (m_input != null) m_input.interactable = p_isInteractable;
        }
    }
}
