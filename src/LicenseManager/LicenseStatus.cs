namespace LicenseManager
{
    /// <summary>
    /// Declaration order sets the underlying values (NONE = 0), so adding members in the middle
    /// changes stored or compared numbers.
    /// </summary>
    public enum LicenseReason
    {
        NONE,            // license is valid
        MISSING_TOKEN,   // the corresponding license does not contain a required Token
        REMAINING_DAYS,  // there is no more day allowed
        UNVERIFIED,      // the wizard has not been validated
        MISSING_MANDATORY,// mandatory fields to authenticate the user are missing
        START_INVALID,   // license date has not begun
        EXPIRED,          // license expired
        UNTRUSTED        // trusted date has expired
    }

    public enum LicenseState
    {
        /// <summary>
        /// UNKNOWN is 0, so a default LicenseStatus reads as "not checked yet" rather than valid.
        /// </summary>
        UNKNOWN,   // state has not been checked yet
        ERROR,     // something prevents the license state to be evaluated
        VALID,     // license state has been evaluate and is valid
        UNSET = UNKNOWN
    }

    /// <summary>
    /// Returned from <see cref="LicenseManager.Core.LicenseValidator.CurrentStatus" />
    /// </summary>
    public struct LicenseStatus
    {
        public LicenseState state;     // the current state of the license
        public LicenseReason reason;   // why is the license state not valid ?
    }
}
