using Battlehub.RTEditor;
using System;
using System.Globalization;
using TMPro;
using UnityEngine;

namespace GARTATRO.RuntimeEditor
{
    /// <summary>
    /// Edits a Vector3 member of the inspected objects, one input per axis. A typed axis is announced by
    /// BeforeChanged{X,Y,Z}Value; with IsLock set the listener applies it (for a proportional scale), else
    /// the axis is written to every target. AfterChanged gives the new vector.
    /// </summary>
    public class Vector3Editor : PropertyEditor<Vector3>
    {
        [SerializeField] protected TMP_InputField m_xInput;
        [SerializeField] protected TMP_InputField m_yInput;
        [SerializeField] protected TMP_InputField m_zInput;

        public bool IsLock { get; set; }
        public event Action<float> BeforeChangedXValue;
        public event Action<float> BeforeChangedYValue;
        public event Action<float> BeforeChangedZValue;
        public event Action<Vector3> AfterChanged;

        protected virtual void Awake()
        {
            if (m_xInput != null) m_xInput.onEndEdit.AddListener(p_text => OnEndEdit(0, p_text));
            if (m_yInput != null) m_yInput.onEndEdit.AddListener(p_text => OnEndEdit(1, p_text));
            if (m_zInput != null) m_zInput.onEndEdit.AddListener(p_text => OnEndEdit(2, p_text));
        }

        /// <summary>Applies a typed value to one axis (0, 1, 2 for x, y, z).</summary>
        public void OnEndEdit(int p_axis, string p_text)
        {
            if (!float.TryParse(p_text, NumberStyles.Float, CultureInfo.InvariantCulture, out float l_value))
            {
                Reload();
                return;
            }
            (p_axis == 0 ? BeforeChangedXValue : p_axis == 1 ? BeforeChangedYValue : BeforeChangedZValue)?.Invoke(l_value);
            if (!IsLock)
            {
                for (int i = 0; i < m_accessors.Length; ++i)
                {
                    Vector3 l_vector = GetValue(i);
                    l_vector[p_axis] = l_value;
                    SetValue(l_vector, i);
                }
            }
            AfterChanged?.Invoke(GetValue());
            EndEdit(true);
        }

        protected override void SetInputField(Vector3 p_value)
        {
            if (m_xInput != null) m_xInput.SetTextWithoutNotify(p_value.x.ToString(CultureInfo.InvariantCulture));
            if (m_yInput != null) m_yInput.SetTextWithoutNotify(p_value.y.ToString(CultureInfo.InvariantCulture));
            if (m_zInput != null) m_zInput.SetTextWithoutNotify(p_value.z.ToString(CultureInfo.InvariantCulture));
        }

        public override void SetState(bool p_isInteractable, Color p_color)
        {
            base.SetState(p_isInteractable, p_color);
            foreach (TMP_InputField l_input in new[] { m_xInput, m_yInput, m_zInput })
            {
                if (l_input != null) l_input.interactable = p_isInteractable;
            }
        }
    }
}
