/*
 * These types map a calendar subscription response to its settings. With SQLite-Net Extensions
 * each setting becomes a child row whose foreign key holds the parent's SqlId, and all cascade
 * operations reach the whole array. The expiry is kept as the raw string, and nothing here parses
 * it.
 */
using Newtonsoft.Json;
using SQLiteNetExtensions.Attributes;
using System;

namespace Dash.Data.Models.Dto
{
    public class CalendarSubscriptionSettingsResponse : BaseDto
    {
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public CalendarSubscriptionSetting[] CalendarSettings { get; set; }
    }

    public class CalendarSubscriptionSetting : BaseDto
    {
        /// <summary>
        /// Cascade operations fill this from the parent's SqlId. JSON never sets it.
        /// </summary>
        [ForeignKey(typeof(CalendarSubscriptionSettingsResponse)), JsonIgnore]
        public int CalendarSubscriptionResponseId { get; set; }

        [JsonProperty("uid")]
        public Guid Uid { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("linkExpirationUtc")]
        public string LinkExpirationUtc { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }

        [JsonProperty("webcalUrl")]
        public string WebcalUrl { get; set; }

        /// <summary>
        /// A single instance is shared by every caller. It has Guid.Empty and null strings, and its
        /// setters stay public.
        /// </summary>
        public static readonly CalendarSubscriptionSetting Empty = new CalendarSubscriptionSetting();
    }
}
