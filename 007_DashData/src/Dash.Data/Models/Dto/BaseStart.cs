/*
 * Describes where a trip or segment begins. BaseStart carries the JSON fields, and each subclass
 * adds one integer foreign key to a single owner type: trip, current trip, trip segment or current
 * trip segment. SQLite-Net therefore keeps each owner's starts in a separate table with the same
 * columns. Date stays the raw string from the JSON; TripSegment parses it whenever a DateTime is
 * needed.
 */
using Newtonsoft.Json;

namespace Dash.Data.Models.Dto
{
    public class TripStart : BaseStart
    {
        [SQLiteNetExtensions.Attributes.ForeignKey(typeof(Trip))]
        public int TripId { get; set; }
    }

    public class CurrentTripStart : BaseStart
    {
        [SQLiteNetExtensions.Attributes.ForeignKey(typeof(CurrentTrip))]
        public int CurrentTripId { get; set; }
    }

    public class CurrentSegmentStart : BaseStart
    {
        [SQLiteNetExtensions.Attributes.ForeignKey(typeof(CurrentTripSegment))]
        public int SegmentId { get; set; }
    }

    public class SegmentStart : BaseStart
    {
        [SQLiteNetExtensions.Attributes.ForeignKey(typeof(TripSegment))]
        public int SegmentId { get; set; }
    }

    public class BaseStart : BaseDto
    {
        [JsonProperty(PropertyName = "cityCode")]
        public string CityCode { get; set; }
        [JsonProperty(PropertyName = "icaoCode")]
        public string IcaoCode { get; set; }
        [JsonProperty(PropertyName = "city")]
        public string City { get; set; }
        [JsonProperty(PropertyName = "state")]
        public string State { get; set; }
        [JsonProperty(PropertyName = "country")]
        public string Country { get; set; }
        [JsonProperty(PropertyName = "date")]
        public string Date { get; set; }
        [JsonProperty(PropertyName = "title")]
        public string Title { get; set; }
        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }
    }
}
