/*
 * Holds the vendor collection read from JSON: air, car and hotel vendor lists as cascaded child
 * rows, each linking back through VendorCollectionId.
 */
using System.Linq;
using Newtonsoft.Json;
using SQLiteNetExtensions.Attributes;

namespace Dash.Data.Models.Dto
{
    public class Vendors : BaseDto
    {
		[OneToMany(CascadeOperations = CascadeOperation.All)]
		[JsonProperty("airVendors")]
        public AirVendor[] AirVendors { get; set; }

		[OneToMany(CascadeOperations = CascadeOperation.All)]
		[JsonProperty("carVendors")]
        public CarVendor[] CarVendors { get; set; }

		[OneToMany(CascadeOperations = CascadeOperation.All)]
		[JsonProperty("hotelVendors")]
        public HotelVendor[] HotelVendors { get; set; }
    }
}
