/*
 * JSON body for sharing a trip with an email address, with a flag for whether alerts are shared
 * too.
 */
using Newtonsoft.Json;

namespace Dash.Data.Models.Post
{
    public class ShareTrip
    {
        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("tripId")]
        public string TripId { get; set; }

        [JsonProperty("shareAlerts")]
        public bool ShareAlerts { get; set; }
    }
}
