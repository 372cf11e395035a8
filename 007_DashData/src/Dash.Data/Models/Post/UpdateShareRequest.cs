/*
 * Immutable body that changes alert sharing on an existing share, identified by a Guid that
 * Newtonsoft writes as a string in JSON.
 */
using System;
using Newtonsoft.Json;

namespace Dash.Data.Models.Post
{
    public class UpdateShareRequest
    {
        [JsonProperty("sharedId")]
        public Guid SharedId { get; }

        [JsonProperty("shareAlerts")]
        public bool ShareAlerts { get; }

        public UpdateShareRequest(Guid sharedId, bool shareAlerts)
        {
            SharedId = sharedId;
            ShareAlerts = shareAlerts;
        }
    }
}
