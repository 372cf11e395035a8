/*
 * Top-level flight search result whose itinerary options are deserialized from flightsCollection
 * and are saved and loaded with it as cascaded SQLite children.
 */
using Newtonsoft.Json;
using SQLiteNetExtensions.Attributes;

namespace Dash.Data.Models.Dto
{
    public class FlightResponse : BaseDto
    {
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        [JsonProperty("flightsCollection")]
        public FlightCollection[] FlightsCollection { get; set; }
    }
}
