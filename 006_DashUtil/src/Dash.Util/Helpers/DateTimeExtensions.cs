/*
 * Turns date and time strings into DateTime values and formats DateTime values as culture-specific
 * text. The parsing methods return DateTime.MinValue on any failure instead of throwing. Every
 * formatting method resolves its format info through GetDateTimeFormatProvider, which falls back
 * to Localizer's cached culture when no provider is given. The abbreviated variants clone that
 * info and swap in abbreviated month and day names before formatting.
 */
using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

namespace Dash.Util.Helpers
{
    /// <summary>
    /// Helper class for all date time manipulation operations.
    /// </summary>
    public static class DateTimeExtensions
    {
        public const int MinutesInADay = 24 * 60;

        /// <summary>
        /// Converts a string of to a date time without time zone.
        /// </summary>
        /// <returns>The date time without time zone.</returns>
        /// <param name="self">Self.</param>
        public static DateTime DateTimeWithoutTimeZone(this string self)
        {
            // Null, empty or whitespace input gives MinValue.
            if (string.IsNullOrWhiteSpace(self))
            {
                return DateTime.MinValue;
            }

            try
            {
                // Finds where a trailing offset starts so it can be cut off, e.g. "10:30+02:00"
                // has '+' at index 5 and becomes "10:30".
                var indexOfPoTimeZone = self.LastIndexOf('+');
                if (indexOfPoTimeZone == -1)
                {
                    // With no '+', a '-' marks the offset only if it comes after the first ':'. A
                    // '-' earlier than that belongs to the date part, so the cut falls at the end
                    // of the text after trailing 'Z' or 'z' is trimmed, e.g. "10:30Z" becomes
                    // "10:30".
                    indexOfPoTimeZone = self.LastIndexOf('-');
                    var indexOfTime = self.IndexOf(':');
                    if (indexOfTime == -1 || indexOfPoTimeZone < indexOfTime)
                    {
                        indexOfPoTimeZone = self.TrimEnd('Z', 'z').Length;
                    }
                }
                // Convert.ToDateTime parses with the current culture; unparsable text throws and
                // is turned into MinValue below.
                return Convert.ToDateTime(self.Substring(0, indexOfPoTimeZone));
            }
            catch (Exception)
            {
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Converts a string value to a Universal <see cref="DateTime"/>.
        /// </summary>
        /// <returns>Converted Universal <see cref="DateTime"/></returns>
        /// <param name="self">The source <see cref="string"/> that is converted to a Universal <see cref="DateTime"/></param>
        public static DateTime ToUniversalDateTime(this string self)
        {
            var converted = DateTime.MinValue;

            // TryParse honours any offset and UtcDateTime shifts to UTC, e.g. "10:00+02:00" gives
            // 08:00 with Kind Utc; null or unparsable text leaves MinValue.
            if (DateTimeOffset.TryParse(self, out DateTimeOffset dateTimeOffset))
            {
                converted = dateTimeOffset.UtcDateTime;
            }

            return converted;
        }

        /// <summary>
        /// Minutes since midnight, ignoring seconds: 14:35 gives 875, always below MinutesInADay.
        /// </summary>
        public static int TotalMinutesPassedForDate(this DateTime value)
            => value.Hour * 60 + value.Minute;

        public static string ToFormattedTimeString(this DateTime value, IFormatProvider provider = null)
        {
            var dateTimeFormatInfo = GetDateTimeFormatProvider(provider);

            return value.ToString("t", dateTimeFormatInfo);
        }

        public static string ToLongDateWithoutDayOfWeekString(this DateTime value, IFormatProvider provider = null)
        {
            var dateTimeFormatInfo = GetDateTimeFormatProvider(provider);
            // Strips the weekday token and surrounding commas and spaces, e.g. "dddd, MMMM d,
            // yyyy" becomes "MMMM d, yyyy".
            var dateFormat = dateTimeFormatInfo.LongDatePattern.Replace("dddd", string.Empty).Trim(',', ' ');

            return value.ToString(dateFormat, dateTimeFormatInfo);
        }

        public static string ToMediumDateString(this DateTime value, IFormatProvider provider = null)
        {
            return value.ToAbbreviatedDateString("D", provider);
        }

        public static string ToYearlessMediumDateString(this DateTime value, IFormatProvider provider = null)
        {
            var dateTimeFormatInfo = GetDateTimeFormatProvider(provider);
            var originalFormat = dateTimeFormatInfo.LongDatePattern;
            // First drops a 'y' followed by a quoted literal, then any remaining 'y', e.g. "dddd,
            // MMMM d, yyyy" becomes "dddd, MMMM d" after trimming.
            var quotedTextRegex = new Regex("y'[^']+'", RegexOptions.Compiled);
            var formatWithoutQuotedText = quotedTextRegex.Replace(originalFormat, string.Empty);
            var formatWithoutLeftoverYChar = formatWithoutQuotedText.Replace("y", string.Empty);

            return value.ToAbbreviatedDateString(formatWithoutLeftoverYChar.Trim(' ', ',', ';'), dateTimeFormatInfo);
        }

        static string ToAbbreviatedDateString(this DateTime value, string format, IFormatProvider provider = null)
        {
            // Cloning gives a writable copy, so the name swaps below cannot fail on a read-only
            // culture or change formatting elsewhere.
            var dateTimeFormatInfo = (DateTimeFormatInfo)GetDateTimeFormatProvider(provider).Clone();
            dateTimeFormatInfo.MonthNames = dateTimeFormatInfo.AbbreviatedMonthNames;
            dateTimeFormatInfo.MonthGenitiveNames = dateTimeFormatInfo.AbbreviatedMonthGenitiveNames;
            dateTimeFormatInfo.DayNames = dateTimeFormatInfo.AbbreviatedDayNames;

            return value.ToString(format, dateTimeFormatInfo);
        }

        public static DateTime Trim(this DateTime date, long roundTicks)
        {
            // Rounds down to a whole multiple of roundTicks and keeps Kind, e.g.
            // TimeSpan.TicksPerMinute drops seconds; zero throws DivideByZeroException.
            return new DateTime(date.Ticks - (date.Ticks % roundTicks), date.Kind);
        }

        static DateTimeFormatInfo GetDateTimeFormatProvider(IFormatProvider provider)
        {
            // Order of lookup: a DateTimeFormatInfo itself, then a culture's format, then
            // Localizer's cached culture.
            if (provider is DateTimeFormatInfo dateTimeFormatInfo)
            {
                return dateTimeFormatInfo;
            }

            if (provider is CultureInfo cultureFormatProvider)
            {
                return cultureFormatProvider.DateTimeFormat;
            }

            return Localizer.Instance.CachedCulture.DateTimeFormat;
        }
    }
}
