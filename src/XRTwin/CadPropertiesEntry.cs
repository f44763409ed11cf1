/*
 * One row of the CAD properties list: a text label holding the key and a string editor bound to
 * the Value property. Any assignment through Value's setter raises ValueChanged, but only when the
 * new string differs from the stored one.
 */
using System;
using Battlehub.RTEditor;
using Battlehub.Utils;
using GARTATRO.RuntimeEditor;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace XRTwin
{
    public class CadPropertiesEntry : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI m_keyLabel;
        [SerializeField] private GARTATRO.RuntimeEditor.StringEditor m_valueLabel;
        public string Key => m_keyLabel.text;

        private string m_value;

        public event Action<CadPropertiesEntry> ValueChanged;

        public string Value
        {
            get => m_value;
            private set
            {
                // An equal string returns early, so no event is raised.
                if (m_value == value)
                {
                    return;
                }

                m_value = value;
                OnLabelValueChanged(m_value);
            }
        }

        private void Start()
        {
            // Binding happens in Start, which runs after CadPropertiesComponent has already called
            // SetValues on the new row.
            m_valueLabel.Init(this, Strong.MemberInfo((CadPropertiesEntry p_entry) => p_entry.Value));
        }

        public void SetValues(string p_key, string p_value)
        {
            m_keyLabel.text = p_key;
            // CadPropertiesComponent subscribes to ValueChanged only after this call, so the
            // initial value is not written back.
            Value = p_value;
        }

        private void OnLabelValueChanged(string p_newValue)
        {
            this.ValueChanged?.Invoke(this);
        }
    }
}
