namespace XRTwin.Data
{
    /// <summary>
    /// Kind of a scenario step, as shown in the scenario list.
    /// </summary>
    public enum ActionType
    {
        WAIT,
        PLACING,
        ROBOTMOVE,
        MEDIA,
        AUDIO
    }
}
