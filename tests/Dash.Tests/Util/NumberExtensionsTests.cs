/*
 * Tests converting minutes of the day to a formatted time and invariant number formatting.
 */
using System;
using System.Globalization;
using Dash.Util.Helpers;
using Xunit;

namespace Dash.Tests.Util
{
    public class NumberExtensionsTests
    {
        [Fact]
        public void MinutesOfTheDayAreShownAsATime()
        {
            var enUs = CultureInfo.GetCultureInfo("en-US");
            // 14 hours times 60 plus 30 minutes gives 870.
            float minutes = new DateTime(2024, 3, 5, 14, 30, 0).TotalMinutesPassedForDate();

            Assert.Equal(870f, minutes);
            // The expected text is built with DateTime's short-time format, so the test does not
            // hard-code the culture's pattern.
            Assert.Equal(new DateTime(1, 1, 1, 14, 30, 0).ToString("t", enUs), minutes.ToFormattedTimeString(enUs));
        }

        [Fact]
        public void InvariantStringUsesAPointWhateverTheCurrentCulture()
        {
            var current = CultureInfo.CurrentCulture;
            try
            {
                // German uses a comma as its decimal separator, so current-culture formatting
                // would give 48,5.
                CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("de-DE");

                Assert.Equal("48.5", 48.5.ToInvariantCultureString());
            }
            finally
            {
                // Restoring in finally keeps the culture change from leaking into other tests,
                // even when the assertion fails.
                CultureInfo.CurrentCulture = current;
            }
        }
    }
}
