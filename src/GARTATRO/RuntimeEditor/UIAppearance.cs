namespace GARTATRO.RuntimeEditor
{
    /// <summary>The theme the application's controls take their colours from.</summary>
    public class UIAppearance
    {
        public UITheme Theme { get; private set; }

        public UIAppearance(UITheme p_theme)
        {
            Theme = p_theme;
        }

        /// <summary>Shows the theme's colours on a control registered to this appearance.</summary>
        public void RefreshTheme(UIControl p_control)
        {
            p_control.ApplyTheme();
        }
    }
}
