/*
 * Holds the list of notification types and titles. Each type is stored as a child row of the
 * response through the cascading one-to-many relation and its foreign key, and the key is left out
 * of JSON.
 */
using Newtonsoft.Json;
using SQLiteNetExtensions.Attributes;
using SQLiteNetExtensions.Extensions;

namespace Dash.Data.Models.Dto
{
    public class NotificationTypesResponse : BaseDto
    {
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        [JsonProperty("types")]
        public NotificationTypes[] Types { get; set; }
    }

    public class NotificationTypes : BaseDto
    {
        [ForeignKey(typeof(NotificationTypesResponse))]
        [JsonIgnore]
        public int NotificationTypesResponseId { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }
        [JsonProperty("title")]
        public string Title { get; set; }
    }
}
