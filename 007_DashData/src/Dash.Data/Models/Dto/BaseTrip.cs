/*
 * Trip fields shared by the trip types are read from JSON and stored as columns.
 */
using Dash.Util;
using Newtonsoft.Json;
using SQLite;

namespace Dash.Data.Models.Dto
{
    public class BaseTrip : BaseDto
    {
        [JsonProperty("pnrId")]
        public string PnrId { get; set; }

        [JsonProperty("tripId")]
        public string TripId { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        /// <summary>
        /// The JSON key is matched exactly as spelled here. A payload using any other spelling
        /// leaves BannerUrl null.
        /// </summary>
        [JsonProperty("bannerlUrl")]
        public string BannerUrl { get; set; }

        [JsonProperty("externalTrip")]
        public int ExternalTrip { get; set; }

        [JsonProperty("international")]
        public bool International { get; set; }

        [JsonProperty("cancellable")]
        public bool Cancellable { get; set; }

        /// <summary>
        /// The trip is personal only when ExternalTrip is exactly 1. A value of 0, 2 or any other
        /// number gives false.
        /// </summary>
        [JsonIgnore]
        public bool IsPersonal => ExternalTrip == 1;

        /// <summary>
        /// This is neither a column nor a JSON field, so after a database read or deserialization
        /// it stays null until code assigns it.
        /// </summary>
        [Ignore, JsonIgnore]
        public TripCollection Parent { get; set; }
    }
}
