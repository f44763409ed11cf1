namespace RalmeTor.Core
{
    /// <summary>
    /// Requested reduction mode.
    /// </summary>
    public enum ReductionMode
    {
        /// <summary>
        /// The requested mode. AUTO leaves the outcome UNDECIDED until it is resolved.
        /// </summary>
        AUTO,
        REDUCED,
        NOT_REDUCED
    }

    /// <summary>
    /// Resulting reduction status.
    /// </summary>
    public enum ReductionStatus
    {
        UNDECIDED,
        REDUCED,
        NOT_REDUCED
    }
}
