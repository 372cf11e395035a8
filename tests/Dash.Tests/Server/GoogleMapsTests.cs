using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Dash.Data.Mapping;
using Xunit;
using TestData = Dash.Tests.Data.DataStore;

namespace Dash.Tests.Server
{
    // GoogleMapsApi against the stand-in's Google Maps paths, answered from the places of the sample data.
    [Collection(TestData.Name)]
    public sealed class GoogleMapsTests : IDisposable
    {
        private readonly SampleBackend _backend = new SampleBackend();

        public void Dispose() => _backend.Dispose();

        [Fact]
        public async Task FuelHotelsAndRoutesAreFoundAmongTheSamplePlaces()
        {
            GoogleMapsApi.CreateInstance(_backend.Server.BaseUrl + "maps/api");

            var fuel = (await GoogleMapsApi.Instance.NearbyPlacesSearch(40.7128, -74.0060, "gas_station")).ToList();
            var hotel = await GoogleMapsApi.Instance.GeocodeAddress("Union Square Hotel, 222 Mason Street, San Francisco, CA 94102");
            var route = await GoogleMapsApi.Instance.Directions("37.7858,-122.4096", WebUtility.UrlEncode("780 North McDonnell Road, San Francisco, CA 94128"));
            var details = await GoogleMapsApi.Instance.GetPlaceDetailsAsync(fuel[0].place_id);

            Assert.Equal("Canal Street Fuel", fuel[0].name);
            Assert.All(fuel, p => Assert.Contains("gas_station", p.types));
            Assert.Equal(37.7858, hotel.results[0].geometry.location.lat, 3);
            var leg = route.routes[0].legs[0];
            Assert.Equal(37.6326, leg.end_location.lat, 3);
            Assert.Equal(leg.distance.value, leg.steps.Sum(s => s.distance.value));
            Assert.Equal(fuel[0].formatted_address, details.formatted_address);
        }
    }
}
