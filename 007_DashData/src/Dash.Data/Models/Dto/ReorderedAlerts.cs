/*
 * An abstract base for alerts read from JSON and stored in SQLite. Two derived values that are not
 * stored are keyed on Severity, compared case-insensitively: a sort rank and an icon name. Segment
 * is nullable, so an alert without a segment number keeps null rather than 0.
 */
using SQLite;
using Newtonsoft.Json;
using System;
using static Dash.Common.Localization.Resources.LocalizedStrings;


namespace Dash.Data.Models.Dto
{
    public abstract class BaseAlert : BaseDto
    {
        [JsonProperty("alertId")]
        public string AlertId { get; set; }

        [JsonProperty("tripId")]
        public string TripId { get; set; }

        [JsonProperty("segment")]
        public int? Segment { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("severity")]
        public string Severity { get; set; }

        [JsonProperty("summary")]
        public string Summary { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }

        [JsonProperty("data")]
        public string Data { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("read")]
        public bool Read { get; set; }

        [JsonProperty("sent")]
        public DateTime Sent { get; set; }

        /// <summary>
        /// Lower values sort first: critical is 0, warning is 1 and info is 2. Any other severity,
        /// including null or empty, gets Int32.MaxValue and sorts after every known level.
        /// "WARNING" ranks 1, the same as "warning".
        /// </summary>
        [Ignore]
        public int SeverityOrder
        {
            get
            {
                if (string.Equals(Severity, "critical", StringComparison.OrdinalIgnoreCase))
                    return 0;

                if (string.Equals(Severity, "warning", StringComparison.OrdinalIgnoreCase))
                    return 1;

                if (string.Equals(Severity, "info", StringComparison.OrdinalIgnoreCase))
                    return 2;

                return Int32.MaxValue;
            }
        }

        /// <summary>
        /// An unknown or null severity falls back to the info icon, the same as info.
        /// </summary>
        [Ignore]
        public string Icon
        {
            get
            {
                if (string.Equals(Severity, "critical", StringComparison.OrdinalIgnoreCase))
                    return "ic_alerts_red.png";

                if (string.Equals(Severity, "warning", StringComparison.OrdinalIgnoreCase))
                    return "ic_alerts_yellow.png";

                if (string.Equals(Severity, "info", StringComparison.OrdinalIgnoreCase))
                    return "ic_alerts_info.png";

                return "ic_alerts_info.png";
            }
        }
    }
}
