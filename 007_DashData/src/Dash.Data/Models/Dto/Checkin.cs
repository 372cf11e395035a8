/*
 * Check-in link data is shared by two entity types. They differ only in the table their foreign
 * key targets: TripSegment for Checkin and CurrentTripSegment for CurrentCheckin. The base holds
 * the JSON fields and a title read from the localized resources on every access. That title is
 * never stored or serialized.
 */
using Dash.Common.Localization.Resources;
using Dash.Data.Models.Interfaces;
using Dash.Util;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;
using System.Diagnostics.CodeAnalysis;
using static Dash.Common.Localization.Resources.LocalizedStrings;

namespace Dash.Data.Models.Dto
{
    /// <summary>
    /// Each subclass maps to its own table, so check-ins for both segment kinds can sit side by
    /// side with separate foreign keys.
    /// </summary>
    public class Checkin : BaseCheckin
    {
        [ForeignKey(typeof(TripSegment))]
        public int SegmentId { get; set; }
    }

    public class CurrentCheckin : BaseCheckin
    {
        [ForeignKey(typeof(CurrentTripSegment))]
        public int SegmentId { get; set; }
    }

    public class BaseCheckin : BaseDto, ILaunchable
    {
        [JsonProperty("url")]
        public string Url { get; set; }

        [JsonProperty("javascript"), WatchIgnore]
        public string Javascript { get; set; }

        [JsonProperty("appId")]
        public string AppId { get; set; }

        [JsonProperty("appUrl")]
        public string AppUrl { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonIgnore, Ignore]
        public string LocalizedTitle => LocalizedStrings.CheckIn;
    }
}
