/*
 * Holds one hotel vendor's code and description, read from JSON and stored as a child row of a
 * Vendors collection.
 */
using Newtonsoft.Json;
using SQLiteNetExtensions.Attributes;

namespace Dash.Data.Models.Dto
{
    public class HotelVendor : BaseDto, IVendor
    {
        [ForeignKey(typeof(Vendors))]
        public int VendorCollectionId { get; set; }

        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }
    }
}
