/*
 * Checks how the remaining days and the expired and started states follow from start and end
 * dates. It covers ValidityTime and License, and also a LicenseDefinition built the way the
 * library hands one back.
 */
using System;
using LicenseManager.Core;
using LicenseManager.Utilities;
using Xunit;

namespace Tests.Licence
{
    public class ValidityTests
    {
        /// <summary>
        /// Builds a LicenseBase.Date from a DateTime's year, month and day, dropping the time of
        /// day.
        /// </summary>
        static LicenseBase.Date Date(DateTime p_day) => new LicenseBase.Date(p_day.Year, p_day.Month, p_day.Day);

        [Fact]
        public void RemainingDaysAndTheExpiredStateComeFromTheDates()
        {
            DateTime today = DateTime.Today;
            // A licence that started five days ago and ends ten days from today has 10 days left.
            Assert.Equal(10, new ValidityTime(today.AddDays(-5), today.AddDays(10)).RemainingDays);

            // the last day, as the service reads it (end of day), still counts: 0 days left, valid
            var lastDay = new ValidityTime(today.AddDays(-5), today.AddHours(23.984));
            Assert.Equal(0, lastDay.RemainingDays);
            Assert.True(new License(new Customer(), lastDay, new string[0]).IsRemainingDateValid);

            var expired = new License(new Customer(), new ValidityTime(today.AddDays(-30), today.AddDays(-1)), new string[0]);
            // An end date of yesterday gives -1, so the count goes below zero rather than stopping
            // at 0, while the start date stays valid.
            Assert.Equal(-1, expired.ValidityTime.RemainingDays);
            Assert.False(expired.IsRemainingDateValid);
            Assert.True(expired.IsStartDateValid);

            // the definition the library hands back, with its own dates
            var definition = new LicenseBase.LicenseDefinition { StartDate = Date(today.AddDays(1)), EndDate = Date(today.AddDays(365)) };
            // An end 365 days ahead gives 365 days left even though the start is tomorrow, and
            // that future start makes IsStartDateValid false.
            Assert.Equal(365, definition.GetValidityTime().RemainingDays);
            Assert.True(definition.IsRemainingDateValid());
            Assert.False(definition.IsStartDateValid());
            // Moving the end to two days ago makes the remaining date invalid.
            definition.EndDate = Date(today.AddDays(-2));
            Assert.False(definition.IsRemainingDateValid());
        }
    }
}
