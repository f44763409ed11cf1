/*
 * Visual styles a view can apply, including mandatory-field and background states.
 */
namespace LicenseManager.View
{
    public enum Theme
    {
        Usual,   // use standard white
        Warning,
        Error,
        Correct,
        LightBackground,
        DarkBackground,
        Disabled,
        MissingMandatory,
        NotMandatory,
    }
}
