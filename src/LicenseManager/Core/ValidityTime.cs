using System;

namespace LicenseManager.Core
{
    /// <summary>
    /// The validity period of a licence. RemainingDays counts whole days from today to the expiration
    /// date: 0 on the last day, negative once the licence has expired.
    /// </summary>
    internal class ValidityTime
    {
        public DateTime StartDate { get; }

        public DateTime Expiration { get; }

        public int RemainingDays => (Expiration.Date - DateTime.Today).Days;

        public ValidityTime(DateTime p_startDate, DateTime p_expiration)
        {
            StartDate = p_startDate;
            Expiration = p_expiration;
        }
    }
}
