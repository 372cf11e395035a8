/*
 * Holds the uri field read from a JSON response in Uri.
 */
using Newtonsoft.Json;

namespace Dash.Data.Models
{
    public class DataTermsResponse
    {
        [JsonProperty("uri")]
        public string Uri { get; set; }
    }
}
