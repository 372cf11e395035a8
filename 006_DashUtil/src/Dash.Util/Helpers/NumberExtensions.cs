/*
 * Formats a minute count as a short time of day and a double as invariant-culture text.
 */
using System;
using System.Globalization;

namespace Dash.Util.Helpers
{
    /// <summary>
    /// Helper class for all number manipulation operations.
    /// </summary>
    public static class NumberExtensions
    {
        public static string ToFormattedTimeString(this float value, IFormatProvider provider = null)
        {
            var dateTimeProvider = provider ?? Localizer.Instance.CachedCulture;
            // The value is truncated and wrapped into one day, e.g. 1530.7 gives 1530, so 1 hour
            // and 30 minutes.
            var hoursPassed = (int)value / 60 % 24;
            var minutesPassed = (int)value % 60;
            var date = DateTime.MinValue;

            date = date.AddHours(hoursPassed);

            return date.AddMinutes(minutesPassed).ToFormattedTimeString(dateTimeProvider);
        }

        public static string ToInvariantCultureString(this double value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }
    }
}
