// Stand-in for the HSVPicker colour picker package: the picker's current colour and its change event.
// No drawing: the colour is set through CurrentColor.
using System;
using UnityEngine;
using UnityEngine.Events;

namespace HSVPicker
{
    [Serializable]
    public class ColorChangedEvent : UnityEvent<Color> { }
}

public class ColorPicker : MonoBehaviour
{
    Color m_color = Color.white;
    public HSVPicker.ColorChangedEvent onValueChanged = new HSVPicker.ColorChangedEvent();

    /// <summary>A change raises onValueChanged with the new colour.</summary>
    public Color CurrentColor
    {
        get { return m_color; }
        set
        {
            if (m_color == value) return;
            m_color = value;
            onValueChanged.Invoke(m_color);
        }
    }
}
