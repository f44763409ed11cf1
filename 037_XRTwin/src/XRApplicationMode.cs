namespace XRTwin
{
    /// <summary>
    /// The application's modes: the project library, editing, the physics simulation and the replay
    /// with its report.
    /// </summary>
    public enum XRApplicationMode
    {
        LAUNCHER,
        DESIGN,
        SIMULATION,
        REPORTING
    }
}
