using System;
using System.Collections.Generic;
using UnityEngine;

namespace GARTATRO.RuntimeEditor
{
    /// <summary>
    /// Maps each <see cref="Theme"/> to a colour.
    /// </summary>
    [CreateAssetMenu(fileName = "ColorTheme", menuName = "GARTATRO/ColorTheme")]
    public class ColorTheme : ScriptableObject
    {
        [Serializable]
        public class ColorItem
        {
            public Theme name;
            public Color color = Color.white;
        }

        [SerializeField] private List<ColorItem> m_colors = new List<ColorItem>();

        /// <summary>
        /// The first entry of that name; a theme with no entry gives white.
        /// </summary>
        public Color GetColor(Theme p_theme)
        {
            ColorItem l_item = m_colors.Find(p_item => p_item.name == p_theme);
            return l_item != null ? l_item.color : Color.white;
        }
    }
}
