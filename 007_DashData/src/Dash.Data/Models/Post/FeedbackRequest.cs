/*
 * JSON body carrying a single feedback text.
 */
using Newtonsoft.Json;

namespace Dash.Data.Models.Post
{
    public class FeedbackRequest
    {
        [JsonProperty("feedback")]
        public string Feedback { get; set; }
    }
}
