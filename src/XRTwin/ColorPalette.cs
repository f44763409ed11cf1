/*
 * Tracks which colour swatch toggle is on in a ToggleGroup, polling every frame and raising
 * ColorChanged when the selected colour differs from m_selectedColor. UpdateToggleGroup works the
 * other way, switching on the toggle whose swatch matches m_selectedColor.
 */
using System;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;

namespace XRTwin
{
    public class ColorPalette : MonoBehaviour
    {
        [Header("UI Elements")]
        public ToggleGroup m_palette;

        public Color32 m_selectedColor;
        public event Action ColorChanged;

        public static Color32 ToColor32(Color p_c)
        {
            // Uses Unity's implicit Color-to-Color32 conversion, which turns each channel into a
            // byte so that swatch comparisons are exact.
            return p_c;
        }

        private void Update()
        {
            UpdateSelectedColor();
        }

        public void UpdateToggleGroup()
        {
            if (m_selectedColor.Equals(null))
            {
                return;
            }

            // The swatch is read from the second Image under each toggle, with the toggle's own
            // GameObject counted first.
            Toggle toggle = m_palette.GetComponentsInChildren<Toggle>().ToList()
                .Find(p_t => ToColor32(p_t.GetComponentsInChildren<Image>()[1].color).Equals(m_selectedColor));
            toggle.isOn = true;
        }

        public void UpdateSelectedColor()
        {
            if (!m_palette.AnyTogglesOn())
            {
                return;
            }

            Color32 col = m_palette.ActiveToggles().ToList().First().transform.GetChild(0).GetComponent<Image>().color;

            if (!col.Equals(m_selectedColor))
            {
                m_selectedColor = col;
                ColorChanged?.Invoke();
            }
        }
    }
}
