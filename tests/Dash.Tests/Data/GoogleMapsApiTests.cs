/*
 * Checks that GoogleMapsApi, created with the local server as its base URL, sends geocoding
 * requests in Google's path and query form and parses Google's JSON reply.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Dash.Data.Mapping;
using Xunit;

namespace Dash.Tests.Data
{
    [Collection(DataStore.Name)]
    public class GoogleMapsApiTests : IDisposable
    {
        private readonly LocalServer _server = new LocalServer();

        public GoogleMapsApiTests() => DataStore.UseServer(_server.BaseUrl);

        public void Dispose() => _server.Dispose();

        [Fact]
        public async Task GeocodingAsksTheConfiguredServerInGoogleShape()
        {
            _server.Answer = _ => "{\"status\":\"OK\",\"results\":[{\"geometry\":{\"location\":{\"lat\":41.5,\"lng\":-87.25}}}]}";
            // The base URL includes the maps/api prefix, so the request path below starts with
            // /maps/api.
            GoogleMapsApi.CreateInstance(_server.BaseUrl + "maps/api");

            var response = await GoogleMapsApi.Instance.GeocodeAddress("1 Main St, Chicago");

            Assert.Equal((41.5f, -87.25f), (response.results[0].geometry.location.lat, response.results[0].geometry.location.lng));
            // Spaces become %20 and the comma %2C. Only the start of the path is compared, so the
            // key's value is not checked.
            Assert.StartsWith("/maps/api/geocode/json?address=1%20Main%20St%2C%20Chicago&key=", _server.Requests.Single());
        }
    }
}
