/*
 * Latitude and longitude pair, held as single-precision floats.
 */
namespace Dash.Data.Models.GoogleMaps
{
    public class GoogleLocation
    {
        public float lat { get; set; }
        public float lng { get; set; }
    }
}
