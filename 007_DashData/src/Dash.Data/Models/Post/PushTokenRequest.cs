/*
 * JSON body that sends one push token under pushToken.
 */
using Newtonsoft.Json;

namespace Dash.Data.Models.Post
{
    public class PushTokenRequest
    {
        [JsonProperty("pushToken")]
        public string PushToken { get; set; }
    }
}
