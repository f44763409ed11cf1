namespace GARTATRO.RuntimeEditor
{
    /// <summary>
    /// Named colours of the application's palette (<see cref="ColorTheme"/>): panel and component
    /// styles, states and the licence banner.
    /// </summary>
    public enum Theme
    {
        DEFAULT,
        Light,
        Dark,
        LIGHT,
        DARK,
        Grey,
        Grey2,
        Black,
        White,
        Soft,
        Maya,
        Mimic,
        Primary,
        Variant2,
        DefaultPanel,
        GOOD,
        RESTRICT,
        READ_ONLY,
        PrimaryColor,
        WarningColor,
        CriticColor,
        licenseWarning,
        licenseError
    }
}
