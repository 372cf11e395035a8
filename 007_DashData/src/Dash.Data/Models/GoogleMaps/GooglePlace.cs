/*
 * One place from a Google Places reply: address parts, formatted address, geometry, id, types and
 * name, with nested classes mirroring the JSON layout.
 */
namespace Dash.Data.Models.GoogleMaps
{
    public class GooglePlace
    {
        public AddressComponents[] address_components { get; set; }
        public string formatted_address { get; set; }
        /// <summary>
        /// Holds the point location plus two rectangles, bounds and viewport, each given by its
        /// northeast and southwest corners.
        /// </summary>
        public Geometry geometry { get; set; }
        public bool partial_match { get; set; }
        /// <summary>
        /// The only field GooglePlaceComparer uses to decide equality.
        /// </summary>
        public string place_id { get; set; }
        public string[] types { get; set; }
        public string name { get; set; }

        /// <summary>
        /// Each component carries a long and a short form of one address part, plus its list of
        /// types.
        /// </summary>
        public class AddressComponents
        {
            public string long_name { get; set; }
            public string short_name { get; set; }
            public string[] types { get; set; }
        }

        public class Geometry
        {
            public Bounds bounds { get; set; }
            public GoogleLocation location { get; set; }
            public string location_type { get; set; }
            public Viewport viewport { get; set; }
        }

        /// <summary>
        /// Viewport and Bounds use separate corner classes with identical lat and lng fields, so a
        /// corner from one cannot be assigned to the other without copying.
        /// </summary>
        public class Viewport
        {
            public Northeast1 northeast { get; set; }
            public Southwest1 southwest { get; set; }
        }

        public class Bounds
        {
            public Northeast northeast { get; set; }
            public Southwest southwest { get; set; }
        }

        public class Northeast
        {
            public float lat { get; set; }
            public float lng { get; set; }
        }

        public class Southwest
        {
            public float lat { get; set; }
            public float lng { get; set; }
        }

        public class Northeast1
        {
            public float lat { get; set; }
            public float lng { get; set; }
        }

        public class Southwest1
        {
            public float lat { get; set; }
            public float lng { get; set; }
        }
    }
}
