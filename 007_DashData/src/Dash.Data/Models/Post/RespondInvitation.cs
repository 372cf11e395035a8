/*
 * JSON body answering a shared invitation: the shared id and whether it was accepted.
 */
using Newtonsoft.Json;

namespace Dash.Data.Models.Post
{
    public class RespondInvitation
    {
        [JsonProperty("sharedId")]
        public string SharedId { get; set; }

        [JsonProperty("accepted")]
        public bool Accepted { get; set; }
    }
}
