namespace XRTwin
{
    /// <summary>
    /// A change applied to the current tool without leaving it (the invert shortcut).
    /// </summary>
    public enum AlterationType
    {
        INVERT
    }

    /// <summary>
    /// Point of view of the desktop camera on the user.
    /// </summary>
    public enum POVMode
    {
        None,
        FirstPerson,
        ThirdPerson
    }
}
