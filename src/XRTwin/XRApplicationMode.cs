namespace XRTwin
{
    /// <summary>
    /// The application's modes: the project library, editing, the physics simulation and the replay
    /// with its report. One bit each, so a set of modes is a mask (the external tools' modes).
    /// </summary>
    [System.Flags]
    public enum XRApplicationMode
    {
        LAUNCHER = 1,
        DESIGN = 2,
        SIMULATION = 4,
        REPORTING = 8
    }
}
