using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace GARTATRO.RuntimeEditor
{
    /// <summary>
    /// A control that takes its colours from the application's appearance: its target graphic shows
    /// the theme's colour for the control's state (normal or disabled).
    /// </summary>
    public class UIControl : MonoBehaviour
    {
        [SerializeField] private string m_controlName = "default";
        [SerializeField] private Graphic m_target;

        private UIAppearance m_appearance;
        private bool m_isInteractable = true;

        public string ControlName => m_controlName;
        public bool IsInteractable => m_isInteractable;

        public static void InitControls(IEnumerable<UIControl> p_controls, UIAppearance p_appearance)
        {
            foreach (UIControl control in p_controls)
            {
                control.RegisterAppearance(p_appearance);
                control.ApplyTheme();
            }
        }

        public void RegisterAppearance(UIAppearance p_appearance)
        {
            m_appearance = p_appearance;
        }

        public void ApplyTheme()
        {
            ApplyTheme(m_appearance?.Theme);
        }

        /// <summary>Shows the theme's colour for the control's state.</summary>
        public void ApplyTheme(UITheme p_theme)
        {
            if (m_target != null && p_theme != null)
            {
                m_target.color = p_theme.GetControlColor(m_controlName).GetColor(m_isInteractable ? State.Normal : State.Disabled);
            }
        }

        /// <summary>Enables or disables the control's selectables and shows the matching colour.</summary>
        public void SetState(bool p_isInteractable)
        {
            m_isInteractable = p_isInteractable;
            foreach (Selectable selectable in GetComponentsInChildren<Selectable>(true))
            {
                selectable.interactable = p_isInteractable;
            }
            ApplyTheme();
        }

        /// <summary>Forgets the target graphic, while its row is rebuilt.</summary>
        public void ClearTarget()
        {
            m_target = null;
        }

        /// <summary>Takes the first graphic under the control as target again.</summary>
        public void ResetTarget()
        {
            m_target = GetComponentInChildren<Graphic>(true);
            ApplyTheme();
        }
    }
}
