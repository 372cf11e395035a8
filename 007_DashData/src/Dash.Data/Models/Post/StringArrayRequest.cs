/*
 * JSON body wrapping an array of strings under values.
 */
using Newtonsoft.Json;

namespace Dash.Data.Models.Post
{
    public class StringArrayRequest
    {
        [JsonProperty("values")]
        public string[] Values { get; set; }
    }
}
