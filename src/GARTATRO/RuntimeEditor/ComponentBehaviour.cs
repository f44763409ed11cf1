using UnityEngine;
using UnityEngine.UI;
using XRTwin;

namespace GARTATRO.RuntimeEditor
{
    /// <summary>
    /// The mode of an inspector component panel: editable or not, and the theme colour of its
    /// background.
    /// </summary>
    public class ComponentBehaviour : MonoBehaviour
    {
        [SerializeField] private ColorTheme m_colorTheme;
        [SerializeField] private Graphic m_background;

        public bool IsInteractable { get; private set; } = true;
        public Theme CurrentTheme { get; private set; }

        /// <summary>Enables or disables the panel's controls and shows the theme's colour.</summary>
        public void SetMode(bool p_isInteractable = true, Theme p_theme = default)
        {
            IsInteractable = p_isInteractable;
            CurrentTheme = p_theme;
            foreach (Selectable selectable in GetComponentsInChildren<Selectable>(true))
            {
                selectable.interactable = p_isInteractable;
            }
            if (m_background != null && m_colorTheme != null)
            {
                m_background.color = m_colorTheme.GetColor(p_theme);
            }
        }
    }
}
