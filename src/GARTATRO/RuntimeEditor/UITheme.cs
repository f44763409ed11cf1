/*
 * Maps each named control to a set of colours, one per State. GetControlColor finds the set by
 * name and GetColor picks the state's colour, so a control with no entry still gets the defaults
 * of a fresh UIStateColor: white in most states, grey when disabled or locked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GARTATRO.RuntimeEditor
{
    public enum State
    {
        Normal,
        Highlighted,
        Pressed,
        Selected,
        Disabled,
        ACTIVE,
        LOCKED
    }

    /// <summary>The colours of a named control, one per state.</summary>
    [Serializable]
    public class UIStateColor
    {
        public string m_name;
        public Color m_normal = Color.white;
        public Color m_highlighted = Color.white;
        public Color m_pressed = Color.white;
        public Color m_selected = Color.white;
        public Color m_disabled = Color.grey;
        public Color m_active = Color.white;
        public Color m_locked = Color.grey;

        public Color GetColor(State p_state)
        {
            switch (p_state)
            {
                case State.Highlighted: return m_highlighted;
                case State.Pressed: return m_pressed;
                case State.Selected: return m_selected;
                case State.Disabled: return m_disabled;
                case State.ACTIVE: return m_active;
                case State.LOCKED: return m_locked;
                // Normal and any value outside the listed cases fall here; for example, (State)99
                // returns m_normal.
                default: return m_normal;
            }
        }
    }

    /// <summary>
    /// The colour theme of the shell: the colours of each named control. An unknown name has the
    /// default colours.
    /// </summary>
    [CreateAssetMenu(fileName = "UITheme", menuName = "GARTATRO/UI Theme", order = 1)]
    public class UITheme : ScriptableObject
    {
        [SerializeField] private List<UIStateColor> m_controls = new List<UIStateColor>();

        public UIStateColor GetControlColor(string p_name)
        {
            // The first entry whose name is exactly equal wins, so later duplicates are ignored. A
            // miss builds a new default set on each call and does not add it to the list.
            return m_controls.FirstOrDefault(p_control => p_control.m_name == p_name) ?? new UIStateColor { m_name = p_name };
        }
    }
}
