/*
 * Describes a launchable tool attached to a segment or trip. BaseTool holds the JSON fields, and
 * each subclass adds the foreign key that ties its row to one owner type, so SQLite-Net stores
 * each owner's tools in its own table. Both segment tool variants point their key at BaseSegment,
 * while the trip variants point at Trip and CurrentTrip.
 */
using Dash.Data.Models.Interfaces;
using Dash.Util;
using Dash.Util.Helpers;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Dash.Data.Models.Dto
{
    public class CurrentSegmentTool : BaseTool
    {
        [ForeignKey(typeof(BaseSegment))]
        public int SegmentId { get; set; }
    }

    public class SegmentTool : BaseTool
    {
        [ForeignKey(typeof(BaseSegment))]
        public int SegmentId { get; set; }
    }

    public class TripTool : BaseTool
    {
        [ForeignKey(typeof(Trip))]
        public int TripId { get; set; }
    }

    public class CurrentTripTool : BaseTool
    {
        [ForeignKey(typeof(CurrentTrip))]
        public int TripId { get; set; }
    }

    public class BaseTool : BaseDto, ILaunchable
    {
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }
        [JsonProperty(PropertyName = "url")]
        public string Url { get; set; }
        [JsonProperty(PropertyName = "icon")]
        public string Icon { get; set; }
        [JsonProperty(PropertyName = "backgroundColor")]
        public string BackgroundColor { get; set; }
        [JsonProperty(PropertyName = "appId")]
        public string AppId { get; set; }
        [JsonProperty(PropertyName = "appUrl")]
        public string AppUrl { get; set; }
        [JsonProperty(PropertyName = "javascript")]
        [WatchIgnore]
        public string Javascript { get; set; }

        #region Getters

        /// <summary>
        /// Translated from Name through the shared Localizer on every read, so it follows the
        /// current culture and is never stored.
        /// </summary>
        [Ignore]
        public string LocalizedTitle => Localizer.Instance.Translate(Name);

        #endregion
    }
}
