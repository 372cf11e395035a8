/*
 * Tests for the DateTime helpers: parsing server time strings with or without their offset,
 * trimming to a tick granularity, and formatting dates for a given culture.
 */
using System;
using System.Globalization;
using Dash.Util.Helpers;
using Xunit;

namespace Dash.Tests.Util
{
    public class DateTimeExtensionsTests
    {
        /// <summary>
        /// A fixed culture keeps the expected strings independent of the test machine.
        /// </summary>
        private static readonly CultureInfo EnUs = CultureInfo.GetCultureInfo("en-US");

        [Fact]
        public void ServerTimesKeepTheirWallClockOrBecomeUtc()
        {
            Assert.Equal(new DateTime(2024, 3, 5, 14, 30, 0), "2024-03-05T14:30:00+05:00".DateTimeWithoutTimeZone());
            // The offset is dropped whatever its sign, so the wall-clock time 14:30 is kept.
            Assert.Equal(new DateTime(2024, 3, 5, 14, 30, 0), "2024-03-05T14:30:00-05:00".DateTimeWithoutTimeZone());

            var utc = "2024-03-05T14:30:00+05:00".ToUniversalDateTime();
            // The +05:00 offset is subtracted, so 14:30 becomes 09:30 UTC.
            Assert.Equal(new DateTime(2024, 3, 5, 9, 30, 0), utc);
            Assert.Equal(DateTimeKind.Utc, utc.Kind);

            // Empty or unparseable input gives DateTime.MinValue rather than an exception.
            Assert.Equal(DateTime.MinValue, "".DateTimeWithoutTimeZone());
            Assert.Equal(DateTime.MinValue, "soon".DateTimeWithoutTimeZone());
            Assert.Equal(DateTime.MinValue, "soon".ToUniversalDateTime());
        }

        [Fact]
        public void TrimCutsToAWholeMultipleAndKeepsTheKind()
        {
            var time = new DateTime(2024, 3, 5, 14, 30, 45, 678, DateTimeKind.Utc);

            var trimmed = time.Trim(TimeSpan.TicksPerMinute);

            // Trimming rounds down: 14:30:45.678 becomes 14:30:00, not 14:31, even though 45
            // seconds is past the half minute.
            Assert.Equal(new DateTime(2024, 3, 5, 14, 30, 0, DateTimeKind.Utc), trimmed);
            Assert.Equal(DateTimeKind.Utc, trimmed.Kind);
        }

        [Fact]
        public void DatesAreShownWithoutTheWeekdayOrYearAsAsked()
        {
            var date = new DateTime(2024, 3, 5, 14, 30, 0);

            Assert.Equal("March 5, 2024", date.ToLongDateWithoutDayOfWeekString(EnUs));
            Assert.Equal("Tue, Mar 5, 2024", date.ToMediumDateString(EnUs));
            Assert.Equal("Tue, Mar 5", date.ToYearlessMediumDateString(EnUs));
        }
    }
}
