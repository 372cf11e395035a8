/*
 * One route from a directions reply: a summary, start and end addresses, and legs that each break
 * into steps with start and end locations, a distance and an encoded polyline.
 */
namespace Dash.Data.Models.GoogleMaps
{
    public class GoogleRoute
    {
        public string summary { get; set; }
        public Leg[] legs { get; set; }
        public string start_address { get; set; }
        public string end_address { get; set; }

        public class Leg
        {
            public Step[] steps { get; set; }
            public GoogleLocation start_location { get; set; }
            public GoogleLocation end_location { get; set; }
            public Distance distance { get; set; }
        }

        public class Step
        {
            public GoogleLocation start_location { get; set; }
            public GoogleLocation end_location { get; set; }
            public Distance distance { get; set; }
            public Polyline polyline { get; set; }
        }

        public class Distance
        {
            public string text { get; set; }
            /// <summary>
            /// Numeric distance for arithmetic; text holds a readable form of the same distance.
            /// </summary>
            public int value { get; set; }
        }

        public class Polyline
        {
            /// <summary>
            /// Encoded path string, stored undecoded.
            /// </summary>
            public string points { get; set; }
        }
    }
}
