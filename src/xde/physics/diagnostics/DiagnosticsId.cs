namespace xde.physics.diagnostics
{
    /// <summary>
    /// Ids of the diagnostic values the physics server reports with its step timings: the time
    /// step (s), the collision detection and solver durations (ms) and the number of contact
    /// points.
    /// </summary>
    public enum DiagnosticsId
    {
        TIMESTEP,
        COLLISION_DETECTION,
        SOLVER,
        CONTACT_POINT_COUNT
    }
}
