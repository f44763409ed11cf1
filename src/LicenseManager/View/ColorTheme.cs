/*
 * Maps Theme values to colors through an asset created from the editor menu. Each ColorItem pairs
 * a serialized Theme with a Color, and GetColor returns the color of the first entry whose Theme
 * matches.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace LicenseManager.View
{
    [Serializable]
    public class ColorItem
    {
        public Color Color { get => m_color; }
        public Theme Name { get => m_colorName; }

        [SerializeField]
        private Theme m_colorName = Theme.Usual;
        [SerializeField]
        private Color m_color = Color.black;
    }

    [CreateAssetMenu(fileName = "ColorTheme", menuName = "LicenseManager/ColorTheme", order = 1)]
    public class ColorTheme : ScriptableObject
    {
        [SerializeField]
        private List<ColorItem> m_theme = new List<ColorItem>();

        /// <summary>
        /// Duplicates are allowed, but Find returns the first matching entry in list order. A null
        /// list, or no entry for the requested Theme, ends in the exception below rather than a
        /// default color.
        /// </summary>
        public Color GetColor(Theme m_colorName)
        {
            if (m_theme != null && m_theme.Exists(x => x.Name == m_colorName))
            {
                var col_colorItem = m_theme.Find(x => x.Name == m_colorName);
                if (col_colorItem != null)
                    return col_colorItem.Color;
            }

            throw new Exception($"No color named {m_colorName.ToString()}");
        }
    }
}
