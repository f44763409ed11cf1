namespace RalmeTor.Core
{
    /// <summary>
    /// Condition under which a button is available.
    /// </summary>
    public enum BUTTON_CONDITION
    {
        /// <summary>
        /// NONE means the button has no condition. CUSTOM leaves the decision to the caller.
        /// </summary>
        NONE,
        APPLICATION_STOPPED,
        APPLICATION_PLAYING,
        PHYSIC_IS_STOPPED,
        PHYSIC_IS_PLAYING,
        CUSTOM
    }
}
