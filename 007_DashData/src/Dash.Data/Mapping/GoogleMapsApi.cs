/*
 * Wraps four Google Maps web service calls behind one shared instance. CreateInstance replaces
 * that instance with one for a given base URL, while Instance creates a default one on first use.
 * Each public method builds its own query string and calls GetAsync. GetAsync appends the API key,
 * sends a GET request, throws on a non-success HTTP status and deserializes the JSON. Each method
 * then runs the decoded model's own EnsureSuccessStatusCode before returning.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Dash.Data.Models.GoogleMaps;
using Dash.Util.Configuration;
using Newtonsoft.Json;

namespace Dash.Data.Mapping
{
    /// <summary>
    /// The Google Maps web services the maps use: geocoding, nearby places, directions and place details.
    /// </summary>
    public sealed class GoogleMapsApi
    {
        private const string DEFAULT_BASE_URL = "https://maps.googleapis.com/maps/api/";
        private const double DEFAULT_RADIUS_METERS = 5000d;

        private static GoogleMapsApi _instance;

        private readonly CustomHttpClient _httpClient;

        private GoogleMapsApi(string baseUrl)
        {
            BaseUrl = (string.IsNullOrWhiteSpace(baseUrl) ? DEFAULT_BASE_URL : baseUrl).TrimEnd('/') + "/";
            _httpClient = CustomHttpClient.Default;
        }

        /// <summary>Points the calls at <paramref name="baseUrl"/> (the app settings' <c>urls.googleMaps</c>).</summary>
        public static void CreateInstance(string baseUrl)
        {
            _instance = new GoogleMapsApi(baseUrl);
        }

        /// <summary>
        /// If CreateInstance has not run, the first read makes an instance with the default URL. A
        /// later CreateInstance replaces it, but callers holding the old instance keep the old URL.
        /// </summary>
        public static GoogleMapsApi Instance => _instance ?? (_instance = new GoogleMapsApi(null));

        public string BaseUrl { get; }

        public async Task<IEnumerable<GooglePlace>> NearbyPlacesSearch(double latitude, double longitude, string type, double radius = DEFAULT_RADIUS_METERS)
        {
            // Invariant culture keeps the decimal point, so the location is sent as "48.85,2.35"
            // even where the culture writes 48,85.
            var location = string.Format(CultureInfo.InvariantCulture, "{0},{1}", latitude, longitude);
            var response = await GetAsync<GoogleMapsResponse>("place/nearbysearch/json",
                $"location={Uri.EscapeDataString(location)}&radius={Math.Round(radius).ToString(CultureInfo.InvariantCulture)}&type={Uri.EscapeDataString(type ?? string.Empty)}");
            response.EnsureSuccessStatusCode();
            // A response without a results list gives an empty sequence, not null.
            return response.results ?? Enumerable.Empty<GooglePlace>();
        }

        /// <param name="origin">"latitude,longitude".</param>
        /// <param name="destination">An address, already URL-encoded by the caller.</param>
        public async Task<GoogleDirectionsResponse> Directions(string origin, string destination)
        {
            var response = await GetAsync<GoogleDirectionsResponse>("directions/json",
                $"origin={Uri.EscapeDataString(origin ?? string.Empty)}&destination={destination}");
            response.EnsureSuccessStatusCode();
            return response;
        }

        public async Task<GoogleMapsResponse> GeocodeAddress(string address)
        {
            var response = await GetAsync<GoogleMapsResponse>("geocode/json", $"address={Uri.EscapeDataString(address ?? string.Empty)}");
            response.EnsureSuccessStatusCode();
            return response;
        }

        public async Task<GooglePlace> GetPlaceDetailsAsync(string placeId)
        {
            var response = await GetAsync<GooglePlaceDetailsResponse>("place/details/json", $"place_id={Uri.EscapeDataString(placeId ?? string.Empty)}");
            response.EnsureSuccessStatusCode();
            return response.result;
        }

        private async Task<T> GetAsync<T>(string service, string query)
        {
            // With no settings or no Google key, the key parameter is sent empty and the request
            // still goes out.
            var key = PlatformSettings.Instance?.ApiKeys?.Google ?? string.Empty;
            var url = $"{BaseUrl}{service}?{query}&key={Uri.EscapeDataString(key)}";

            // The request is sent with CancellationToken.None, so a caller cannot cancel it, and
            // the response is disposed after reading.
            using (HttpResponseMessage response = await _httpClient.GetAsync(url, CancellationToken.None))
            {
                // An HTTP error throws HttpRequestException here, before any JSON is read.
                response.EnsureSuccessStatusCode();
                string content = await response.Content.ReadAsStringAsync();
                // A body that deserializes to null, such as the JSON literal null, is turned into
                // a GoogleApiException.
                return JsonConvert.DeserializeObject<T>(content)
                       ?? throw new GoogleApiException("Empty response.", null, string.Empty);
            }
        }
    }
}
