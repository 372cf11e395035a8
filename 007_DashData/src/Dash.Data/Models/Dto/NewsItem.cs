/*
 * An attachment of a news item: file name, description and URL from JSON, stored as a row whose
 * foreign key points to a NewsItem.
 */
using Newtonsoft.Json;

namespace Dash.Data.Models.Dto
{
    public class AttachmentModel : BaseDto
    {
        [SQLiteNetExtensions.Attributes.ForeignKey(typeof(NewsItem))]
        public int NewsItemId { get; set; }

        [JsonProperty("fileName")]
        public string FileName { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }
    }
}
