// Stand-in for the Dash backend: turns the sample data's relative dates into dates near the day the server starts.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace DashServer
{
    /// <summary>
    /// A date in the data file is written relative to the start of the server, so that the trips stay current:
    /// <c>@+1d 08:30 America/New_York</c> is tomorrow at 08:30 in that zone, written with its offset
    /// (<c>2025-06-02T08:30:00-04:00</c>); <c>@+3h America/Chicago</c> is three hours from now (on a
    /// five-minute mark) in that zone (each part of the shift has its own sign, none means +: <c>@+3d+8h30m</c>); the zone may also be a fixed offset (<c>-05:00</c>) or <c>Z</c>, which
    /// writes a plain UTC time (<c>2025-06-02T12:30:00Z</c>) for the fields that are not trip dates.
    /// </summary>
    public static class RelativeDates
    {
        private static readonly Regex Token = new Regex(
            @"^@(?<shift>[+-]\d+[dhm](?:[+-]?\d+[dhm])*)(?: (?<time>\d{1,2}:\d{2}))? (?<zone>\S+)$",
            RegexOptions.Compiled | RegexOptions.CultureInvariant);

        private static readonly Regex Part = new Regex(@"(?<n>[+-]?\d+)(?<unit>[dhm])", RegexOptions.Compiled);

        public static bool IsToken(string value) =>
            value != null && value.Length > 2 && value[0] == '@' && (value[1] == '+' || value[1] == '-');

        /// <summary>Replaces every relative date in the tree, in place.</summary>
        public static void ResolveAll(JToken root, DateTimeOffset now)
        {
            foreach (var value in (root is JContainer container ? container.DescendantsAndSelf() : new[] { root }).OfType<JValue>().ToList())
            {
                if (value.Type == JTokenType.String && IsToken((string)value.Value))
                {
                    value.Value = Resolve((string)value.Value, now, value.Path);
                }
            }
        }

        public static string Resolve(string token, DateTimeOffset now, string where = null)
        {
            var match = Token.Match(token);
            if (!match.Success)
            {
                throw new InvalidDataException($"Bad relative date '{token}' at {where ?? "?"}: write @+1d 08:30 America/New_York, @+3h Z or @-2d 14:00 -05:00.");
            }

            int days = 0, hours = 0, minutes = 0;
            foreach (Match part in Part.Matches(match.Groups["shift"].Value))
            {
                int n = int.Parse(part.Groups["n"].Value, CultureInfo.InvariantCulture);
                switch (part.Groups["unit"].Value)
                {
                    case "d": days += n; break;
                    case "h": hours += n; break;
                    default: minutes += n; break;
                }
            }

            string zone = match.Groups["zone"].Value;
            bool utc = zone == "Z";
            TimeZoneInfo tz = utc ? TimeZoneInfo.Utc : FindZone(zone, token, where);
            TimeSpan? fixedOffset = TryParseOffset(zone);

            DateTimeOffset instant;
            if (match.Groups["time"].Success)
            {
                var time = TimeSpan.Parse(match.Groups["time"].Value, CultureInfo.InvariantCulture);
                DateTime localToday = fixedOffset.HasValue
                    ? now.ToOffset(fixedOffset.Value).Date
                    : TimeZoneInfo.ConvertTime(now, tz).Date;
                DateTime local = localToday.AddDays(days).Add(time).AddHours(hours).AddMinutes(minutes);
                TimeSpan offset = fixedOffset ?? tz.GetUtcOffset(local);
                instant = new DateTimeOffset(local, offset);
            }
            else
            {
                var mark = new DateTimeOffset(now.UtcTicks - now.UtcTicks % TimeSpan.FromMinutes(5).Ticks, TimeSpan.Zero);
                instant = mark.AddDays(days).AddHours(hours).AddMinutes(minutes);
                instant = fixedOffset.HasValue ? instant.ToOffset(fixedOffset.Value) : TimeZoneInfo.ConvertTime(instant, tz);
            }

            return utc ? FormatUtc(instant) : FormatWithOffset(instant);
        }

        /// <summary>A trip date: local wall time and an explicit offset, never Z.</summary>
        public static string FormatWithOffset(DateTimeOffset value) =>
            value.ToString("yyyy-MM-dd'T'HH:mm:sszzz", CultureInfo.InvariantCulture);

        public static string FormatUtc(DateTimeOffset value) =>
            value.UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);

        public static TimeZoneInfo FindZone(string zone, string token = null, string where = null)
        {
            var offset = TryParseOffset(zone);
            if (offset.HasValue)
            {
                return TimeZoneInfo.CreateCustomTimeZone(zone, offset.Value, zone, zone);
            }

            try
            {
                return TimeZoneInfo.FindSystemTimeZoneById(zone);
            }
            catch (Exception)
            {
                throw new InvalidDataException($"Unknown time zone '{zone}' in '{token}' at {where ?? "?"}.");
            }
        }

        private static TimeSpan? TryParseOffset(string zone)
        {
            if (zone.Length == 6 && (zone[0] == '+' || zone[0] == '-') && zone[3] == ':' &&
                int.TryParse(zone.Substring(1, 2), out int h) && int.TryParse(zone.Substring(4, 2), out int m))
            {
                var span = new TimeSpan(h, m, 0);
                return zone[0] == '-' ? -span : span;
            }

            return null;
        }
    }
}
