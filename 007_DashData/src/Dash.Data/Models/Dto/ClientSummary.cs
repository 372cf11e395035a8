/*
 * Client settings come from JSON. Rollup, name, the chat flag and the resource links are
 * persisted, the links as cascaded child rows. Registration, the default country code and the
 * country list carry SQLite's Ignore. They hold values only in a freshly deserialized object and
 * come back as defaults after a database read.
 */
using Newtonsoft.Json;
using SQLiteNetExtensions.Attributes;
using System.Collections.Generic;
using SQLite;

namespace Dash.Data.Models.Dto
{
    public class ClientSummary : BaseDto
    {
        [JsonProperty("rollup")]
        public string Rollup { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("resources"), OneToMany(CascadeOperations = CascadeOperation.All)]
        public ContentModel[] Resources { get; set; }

        [JsonProperty("enableAgentChat")]
        public bool EnableAgentChat { get; set; }

        [JsonProperty("enableRegistration"), Ignore]
        public bool EnableRegistration { get; set; }

        [JsonProperty("defaultCountryCode"), Ignore]
        public string DefaultCountryCode { get; set; }

        [JsonProperty("countries"), Ignore]
        public IEnumerable<Country> Countries { get; set; }
    }

    /// <summary>
    /// Each key and URL pair is one row that points back to its ClientSummary through the parent's
    /// SqlId.
    /// </summary>
    public class ContentModel : BaseDto
    {
        [ForeignKey(typeof(ClientSummary))]
        public int ClientSummaryId { get; set; }

        [JsonProperty("key")]
        public string Key { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }
    }
}
