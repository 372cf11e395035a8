/*
 * Top-level payload holding the current trip, the trips and the user id. Cascaded relations make
 * SQLite-Net Extensions read, write and delete the children together with the collection.
 */
using System.Linq;
using Dash.Common.Localization.Resources;
using Dash.Data.Models.Enums;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Dash.Data.Models.Dto
{
    public class TripCollection : BaseDto
    {
        [OneToOne(CascadeOperations = CascadeOperation.All)]
        [JsonProperty(PropertyName = "currentTrip")]
        public CurrentTrip CurrentTrip { get; set; }

        private Trip[] _trips;

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        [JsonProperty(PropertyName = "trips")]
        public Trip[] Trips
        {
            get { return _trips; }
            // Assigning an array points each trip's Parent at this collection, which is the link
            // TripSegment follows through Parent.Parent to read UserId. Replacing an element
            // inside the existing array skips this step; a null array is stored as is.
            set
            {
                if (value != null)
                {
                    foreach (var trip in value)
                    {
                        trip.Parent = this;
                    }
                }

                _trips = value;
            }
        }

        [JsonProperty(PropertyName = "userId")]
        public string UserId { get; set; }
    }
}
