using System;
using UnityEngine;
using UnityEngine.UI;

namespace GARTATRO.RuntimeEditor
{
    /// <summary>
    /// Tints a graphic with the theme's colour of a named control in the current state; changing the
    /// name or the state shows the new colour.
    /// </summary>
    public class UITint : MonoBehaviour
    {
        [SerializeField] private UITheme m_theme;
        [SerializeField] private Graphic m_target;
        [SerializeField] private string m_name = "default";
        [SerializeField] private State m_state;

        public event Action StateChanged;

        public string Name
        {
            get => m_name;
            set { m_name = value; ApplyColor(); }
        }

        public State State
        {
            get => m_state;
            set
            {
                if (m_state == value) return;
                m_state = value;
                ApplyColor();
                StateChanged?.Invoke();
            }
        }

        private void Awake()
        {
            if (m_target == null) m_target = GetComponent<Graphic>();
            ApplyColor();
        }

        private void ApplyColor()
        {
            if (m_target != null && m_theme != null) m_target.color = m_theme.GetControlColor(m_name).GetColor(m_state);
        }
    }
}
