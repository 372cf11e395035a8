/*
 * Wraps the server's REST API for trip, flight, profile, sharing, notification, invoice and
 * data-audit calls. Each public method builds an endpoint from the API base URL and sends the
 * request through a CustomHttpClient that receives OnCreatingApiRequest as its header callback. It
 * then turns the reply into a model object, a flag or a message. One object is built by
 * CreateInstance and reached through the static Instance property. Most methods first check
 * connectivity with Xamarin.Essentials and re-check the cancellation token after each await.
 * Successful bodies are deserialized with Newtonsoft.Json, while unexpected statuses go through
 * CreateExceptionWithResponseData and HandleException, so callers usually receive null, false or
 * an empty object instead of an exception. HandleException reports each failure in the background
 * unless it comes from a cancellation the caller requested.
 */
using Dash.Data.Models.Dto;
using Dash.Data.Models.Interfaces;
using Dash.Data.Models.Post;
using Dash.Util;
using Dash.Util.Helpers;
using Dash.Util.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Dash.Data.Models;
using Dash.Data.Models.DataAudit;
using static Dash.Common.Localization.Resources.LocalizedStrings;
using NotificationTypes = Dash.Data.Models.Dto.NotificationTypes;
using EventId = Dash.Data.Models.DataAudit.EventId;

namespace Dash.Data
{
    /// <summary>
    /// Holds two HTTP clients. _apiHttpClient is rooted at the API base URL, is created and owned
    /// by this object, and has the header callback attached. _httpClient is the shared
    /// CustomHttpClient.Default, used only for raw file downloads, so those requests carry none of
    /// the API headers. The constructor is private, so new objects come only from CreateInstance.
    /// Dispose releases only the owned API client.
    /// </summary>
    public sealed class WebApi : IDisposable
    {
        /// <summary>
        /// JSON key read by ParseString from error and status bodies; login, forgot-password,
        /// feedback, membership and share calls return its value to the caller as their message
        /// text.
        /// </summary>
        private const string MESSAGE_KEY = "message";
        /// <summary>
        /// JSON key holding the link in the privacy reply; GetPrivacyPolicyAsync returns only this
        /// field and ignores the rest of the body.
        /// </summary>
        private const string URL_KEY = "url";

        /// <summary>
        /// Server root exactly as passed to CreateInstance; phrase audio paths are resolved against
        /// it, and the API base URL is this value with "api/" appended.
        /// </summary>
        public string ServerBaseUrl { get; }

        /// <summary>
        /// Header names written by OnCreatingApiRequest. AppId, DeviceId, AppVersion and OsVersion
        /// take their values from IDevice and are added to each request the callback receives.
        /// UserId and AuditId carry the two token callbacks' values and are added only when the
        /// user token is non-empty.
        /// </summary>
        public const string AppId = "x-app-id";
        public const string DeviceId = "x-device-id";
        public const string AppVersion = "x-app-version";
        public const string OsVersion = "x-os-version";
        public const string UserId = "x-user-id";
        public const string AuditId = "x-audit-id";
        public const string Timestamp = "x-timestamp";
        /// <summary>
        /// Used both as the StringContent media type of request bodies and as the Accept header, so
        /// the server is told it receives JSON and is asked to answer in JSON.
        /// </summary>
        private const string JSON_CONTENT_TYPE = "application/json";

        private readonly IDevice _device;
        private readonly CustomHttpClient _apiHttpClient;
        private readonly CustomHttpClient _httpClient;
        /// <summary>
        /// Called inside OnCreatingApiRequest instead of being read once at construction, so a
        /// token that changes after this object is built is picked up on the next request.
        /// </summary>
        private readonly Func<string> _getUserToken;
        private readonly Func<string> _getAuditUserToken;
        /// <summary>
        /// Server root plus "api/"; every API endpoint string in this class is built by appending a
        /// path, and sometimes a query, to this value.
        /// </summary>
        private readonly string _apiBaseUrl;

        /// <summary>
        /// Rejects a null value for any of the four arguments with ArgumentNullException before
        /// either client exists. The API base URL is formed by plain concatenation, so
        /// serverBaseUrl must already end with '/' for "api/" to become its own path segment. A
        /// root ending in "/" gives ".../api/", while one without it gives "api/" glued onto the
        /// last segment.
        /// </summary>
        private WebApi(IDevice device, string serverBaseUrl, Func<string> getUserToken, Func<string> getAuditUserToken)
        {
            _device = device ?? throw new ArgumentNullException(nameof(device));
            ServerBaseUrl = serverBaseUrl ?? throw new ArgumentNullException(nameof(serverBaseUrl));
            _getUserToken = getUserToken ?? throw new ArgumentNullException(nameof(getUserToken));
            _getAuditUserToken = getAuditUserToken ?? throw new ArgumentNullException(nameof(getAuditUserToken));

            _apiBaseUrl = serverBaseUrl + "api/";
            // The callback is only handed to the client here; the constructor never calls it. It
            // receives an HttpRequestMessage and adds language, device and user headers to it.
            _apiHttpClient = new CustomHttpClient(_apiBaseUrl, OnCreatingApiRequest);
            // Reuses the shared default client instead of creating one. That is why Dispose leaves
            // it alone: this object did not create it.
            _httpClient = CustomHttpClient.Default;
        }

        /// <summary>
        /// Builds the single shared object. Until this runs, Instance is null and any Instance call
        /// throws NullReferenceException. Each later call builds a new object with its own API
        /// client and replaces Instance.
        /// </summary>
        public static void CreateInstance(IDevice device, string serverBaseUrl, Func<string> getUserToken, Func<string> getAuditUserToken)
        {
            Instance = new WebApi(device, serverBaseUrl, getUserToken, getAuditUserToken);
        }

        public static WebApi Instance { get; private set; }

        /// <summary>
        /// Joins key, secret and timestamp with no separator, hashes the UTF-8 bytes with SHA-256
        /// and returns the digest in Base64. The 32-byte digest always encodes to 44 characters
        /// ending in one '='. Because there is no separator, ("ab","c",t) and ("a","bc",t) hash the
        /// same input and give the same signature.
        /// </summary>
        public static string CalculateApiSignature(string apiKey, string apiSecret, string timestamp)
        {
            var toHash = apiKey + apiSecret + timestamp;

            using (var sha = SHA256.Create())
            {
                var bytesToHash = Encoding.UTF8.GetBytes(toHash);
                var hashed = sha.ComputeHash(bytesToHash);
                var converted = Convert.ToBase64String(hashed);

                return converted;
            }
        }

        /// <summary>
        /// Returns whole seconds since the Unix epoch, measured from DateTime.UtcNow, as a decimal
        /// string. The local time zone therefore does not change the value.
        /// </summary>
        public static string GetTimeStamp()
        {
            TimeSpan timestamp = DateTime.UtcNow - new DateTime(1970, 1, 1);
            // The int cast truncates toward zero, dropping the fractional part: 1.9 seconds past a
            // whole second counts as that whole second.
            return ((int)timestamp.TotalSeconds).ToString();
        }

        /// <summary>
        /// Turns "?a=1&amp;&amp;b=2" into {a:"1", b:"2"}. The leading '?' is trimmed, empty pieces
        /// from doubled '&amp;' are dropped, and each piece is split at '='. Only the first two
        /// parts are kept, so "a=1=2" yields a="1". A piece without '=' throws
        /// IndexOutOfRangeException, and a repeated key throws ArgumentException from ToDictionary.
        /// Null gives an empty dictionary. Values are not URL-decoded.
        /// </summary>
        public static Dictionary<string, string> GetQueryStringValues(string query)
        {
            return
                (query?.TrimStart('?').Split(new[] {'&'}, StringSplitOptions.RemoveEmptyEntries) ?? new string[0])
                .ToDictionary(kvp => kvp.Split('=')[0], kvp => kvp.Split('=')[1]);
        }

        /// <summary>
        /// Rebuilds "?k=v&amp;k=v" in the dictionary's enumeration order, without encoding. Null
        /// returns an empty string, but an empty dictionary returns a lone "?".
        /// </summary>
        private static string BuildQueryString(Dictionary<string, string> parameters)
        {
            if (parameters == null)
            {
                return String.Empty;
            }

            return "?" + string.Join("&", parameters.Select(kvp => kvp.Key + "=" + kvp.Value));
        }

        /// <summary>
        /// Round-trips a query through parse and rebuild. This drops empty segments and anything
        /// after a second '=' in a pair, and throws on a pair without '=' or on a duplicate key.
        /// Example: "a=1&amp;&amp;b=2" becomes "?a=1&amp;b=2"; both null and "" become "?".
        /// </summary>
        private static string ValidateQueryString(string query)
        {
            Dictionary<string, string> qsValues = GetQueryStringValues(query);
            return BuildQueryString(qsValues);
        }

        /// <summary>
        /// Posts the credentials as JSON to the login path with the scale in the query string,
        /// unencoded. Unlike most methods, it checks neither connectivity nor cancellation. Any
        /// network or parse failure is reported and the starting LoginResponse.Invalid value is
        /// returned.
        /// </summary>
        public async Task<LoginResponse> LoginAsync(string username, string password, string scale)
        {
            var loginResult = LoginResponse.Invalid;

            try
            {
                string endpoint = $"{_apiBaseUrl}/login?scale={scale}";

                string body = JsonConvert.SerializeObject(new LoginRequest(username, password));
                using (var content = new StringContent(body, Encoding.UTF8, JSON_CONTENT_TYPE))
                using (HttpResponseMessage response = await _apiHttpClient.PostAsync(endpoint, content, CancellationToken.None))
                {
                    string responseContent = await response.Content.ReadAsStringAsync();

                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        // Only exactly 200 is treated as a successful login; a 201 or 204 falls to
                        // the message branch instead of being deserialized.
                        loginResult = JsonConvert.DeserializeObject<LoginResponse>(responseContent);
                    }
                    else if (!string.IsNullOrEmpty(responseContent))
                    {
                        // ParseString throws on a body that is not a JSON object, such as an HTML
                        // error page. The exception lands in the catch below, and the caller gets
                        // the invalid result with no message set.
                        string message = ParseString(responseContent, MESSAGE_KEY);
                        if (!string.IsNullOrEmpty(message))
                        {
                            loginResult.Message = message;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException(ex, CancellationToken.None);
            }

            return loginResult;
        }

        public async Task<ClientSummary> GetClientSummaryAsync(string scale, CancellationToken cancellationToken)
        {
            ClientSummary clientSummary = null;
            try
            {
                if (CheckActiveInternetConnection())
                {
                    string endpoint = $"{_apiBaseUrl}/client?scale={scale?.TrimStart('@')}";
                    using (HttpResponseMessage response = await _apiHttpClient.GetAsync(endpoint, cancellationToken))
                    {
                        // Cancellation is checked again after each await, so a request cancelled
                        // mid-flight returns null instead of deserializing a result the caller no
                        // longer wants. Most methods below repeat this pattern.
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return null;
                        }

                        string responseContent = await response.Content.ReadAsStringAsync();
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return null;
                        }

                        if (response.IsSuccessStatusCode)
                        {
                            clientSummary = JsonConvert.DeserializeObject<ClientSummary>(responseContent);
                        }
                        else if (response.StatusCode != HttpStatusCode.Unauthorized)
                        {
                            throw CreateExceptionWithResponseData(response, responseContent);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException(ex, cancellationToken);
            }

            return clientSummary;
        }

        /// <summary>
        /// Same flow as the scale-only overload, but adds the email domain as a URL-encoded query
        /// value, so "a&amp;b" is sent as "a%26b". The scale is still sent unencoded, with its
        /// leading '@' trimmed.
        /// </summary>
        public async Task<ClientSummary> GetClientSummaryAsync(string emailDomain, string scale, CancellationToken cancellationToken)
        {
            ClientSummary clientSummary = null;
            try
            {
                if (CheckActiveInternetConnection())
                {
                    string endpoint = $"{_apiBaseUrl}/client?email={WebUtility.UrlEncode(emailDomain)}&scale={scale?.TrimStart('@')}";
                    using (HttpResponseMessage response = await _apiHttpClient.GetAsync(endpoint, cancellationToken))
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return null;
                        }

                        string responseContent = await response.Content.ReadAsStringAsync();
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return null;
                        }

                        if (response.IsSuccessStatusCode)
                        {
                            clientSummary = JsonConvert.DeserializeObject<ClientSummary>(responseContent);
                        }
                        else if (response.StatusCode != HttpStatusCode.Unauthorized)
                        {
                            throw CreateExceptionWithResponseData(response, responseContent);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException(ex, cancellationToken);
            }

            return clientSummary;
        }

        /// <summary>
        /// Forwards a caller-supplied query, normalised by ValidateQueryString, to login/masquerade
        /// and wraps the returned token in DataResponse. A failure status whose JSON body holds a
        /// non-empty "message" returns false with that text. An empty body or a missing message
        /// falls through to false with an empty message. There is no connectivity check, and a
        /// caught exception's own Message is returned to the caller after it is reported.
        /// </summary>
        public async Task<DataResponse<TokenModel>> MasqueradeAsync(string query, CancellationToken cancellationToken)
        {
            try
            {
                // Malformed or duplicate query pairs throw here, before any request is sent, and
                // end in the catch with the exception message returned. A null query still
                // produces a trailing "?" on the endpoint.
                string validatedQueryString = ValidateQueryString(query);
                string endpoint = $"{_apiBaseUrl}/login/masquerade{validatedQueryString}";
                using (HttpResponseMessage response = await _apiHttpClient.GetAsync(endpoint, cancellationToken))
                {
                    string responseContent = await response.Content.ReadAsStringAsync();

                    if (response.IsSuccessStatusCode)
                    {
                        var responseResult = JsonConvert.DeserializeObject<TokenModel>(responseContent);
                        return new DataResponse<TokenModel>(true, string.Empty, responseResult);
                    }
                    else if (!string.IsNullOrEmpty(responseContent))
                    {
                        // JObject.Parse throws if the error body is not a JSON object, which also
                        // ends in the catch with ex.Message returned.
                        var jsonObject = JObject.Parse(responseContent);
                        String result = jsonObject[MESSAGE_KEY]?.ToString() ?? "";
                        if (!string.IsNullOrEmpty(result))
                        {
                            return new DataResponse<TokenModel>(false, result, null);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException(ex, cancellationToken);
                return new DataResponse<TokenModel>(false, ex.Message, null);
            }

            return new DataResponse<TokenModel>(false, String.Empty, null);
        }

        /// <summary>
        /// Asks for alternative flights on the route of one segment. Returns null when cancelled or
        /// when the status is anything other than 200, including 401 and server errors, and those
        /// are not reported. Offline, or after a caught exception, it returns the empty
        /// FlightResponse instead of null, so callers must handle both shapes.
        /// </summary>
        public async Task<FlightResponse> GetAlternateFlights(string tripId, ISegment flightSegment, CancellationToken cancellationToken, bool allAirlines)
        {
            var flightResponse = new FlightResponse();
            try
            {
                if (WebApi.CheckActiveInternetConnection())
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return null;
                    }

                    // The custom format gives the local start time to the minute with a literal
                    // 'T'; its ':' characters are why the value is URL-encoded in the endpoint
                    // below.
                    string start = flightSegment.StartDate.ToString("yyyy-MM-ddTHH:mm");
                    //if airline is known send it. Else send empty value to get alternate flights from all airlines.
                    string airline = allAirlines ? string.Empty : flightSegment.VendorCode;
                    // Reads UserId two Parent levels up from the segment; a missing parent at
                    // either level gives an empty userId parameter instead of throwing.
                    string userId = flightSegment.Parent?.Parent?.UserId ?? string.Empty;
                    // Every inserted value is URL-encoded. A null city code or vendor code still
                    // produces an empty parameter, because WebUtility.UrlEncode returns null for
                    // null and string.Format renders null as empty.
                    string endpoint = _apiBaseUrl + string.Format("/trip/flights/{0}?startAirportCode={1}&endAirportCode={2}&userLocalTime={3}&vendorsToInclude={4}&userId={5}",
                                                                      WebUtility.UrlEncode(tripId), WebUtility.UrlEncode(flightSegment.Start.CityCode),
                                                                      WebUtility.UrlEncode(flightSegment.End.CityCode), WebUtility.UrlEncode(start), WebUtility.UrlEncode(airline), WebUtility.UrlEncode(userId));

                    if (cancellationToken.IsCancellationRequested)
                    {
                        return null;
                    }

                    using (HttpResponseMessage response = await _apiHttpClient.GetAsync(endpoint, cancellationToken))
                    {
                        // Requires exactly 200 and no cancellation. Every other outcome takes the
                        // else branch below and returns null without any report.
                        if (response.StatusCode == HttpStatusCode.OK && !cancellationToken.IsCancellationRequested)
                        {
                            string result = await response.Content.ReadAsStringAsync();
                            if (cancellationToken.IsCancellationRequested)
                            {
                                return null;
                            }

                            if (response.IsSuccessStatusCode)
                            {
                                // An empty body is treated as no flights. A JSON "null" body makes
                                // flights null and the Count check throws; that is reported and
                                // the empty response is returned.
                                List<FlightCollection> flights = !string.IsNullOrEmpty(result) ? JsonConvert.DeserializeObject<List<FlightCollection>>(result) :
                                                         new List<FlightCollection>();
                                if (flights.Count > 0)
                                {
                                    // Set only when there is at least one collection, so an empty
                                    // list leaves FlightsCollection as the FlightResponse
                                    // constructor left it.
                                    flightResponse.FlightsCollection = flights.ToArray();
                                }
                            }
                            else if (response.StatusCode != HttpStatusCode.Unauthorized)
                            {
                                throw CreateExceptionWithResponseData(response, result);
                            }
                        }
                        else
                        {
                            return null;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException(ex, cancellationToken);
            }

            return flightResponse;
        }

        /// <summary>
        /// Posts the whole memberships object to the profile path. Returns null, not a
        /// DataResponse, when cancelled before or after the request. If the body is non-empty, 2xx,
        /// 400 and 401 all return a DataResponse with the 2xx flag and the body's "message", so a
        /// 400 message reaches the caller. Other statuses are thrown and reported. Offline, an
        /// empty body or an exception give false with an empty message.
        /// </summary>
        public async Task<DataResponse> AddUpdateMembershipsAsync(Memberships memberships, CancellationToken cancellationToken)
        {
            try
            {
                string endpoint = $"{_apiBaseUrl}/profile";

                // Serialised before the connectivity check, so a serialisation error is reported
                // even when the device is offline.
                string body = JsonConvert.SerializeObject(memberships);

                if (CheckActiveInternetConnection())
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return null;
                    }

                    using (var content = new StringContent(body, Encoding.UTF8, JSON_CONTENT_TYPE))
                    using (HttpResponseMessage response = await _apiHttpClient.PostAsync(endpoint, content, cancellationToken))
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return null;
                        }

                        string result = await response.Content.ReadAsStringAsync();
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return null;
                        }

                        if (!string.IsNullOrEmpty(result))
                        {
                            // Parsed before the status check. A non-JSON body therefore throws
                            // here on any status, including 400 and 401, and is reported instead
                            // of returned.
                            string message = ParseString(result, MESSAGE_KEY);

                            if (!response.IsSuccessStatusCode && response.StatusCode != HttpStatusCode.Unauthorized &&
                                response.StatusCode != HttpStatusCode.BadRequest)
                            {
                                throw CreateExceptionWithResponseData(response, result);
                            }

                            return new DataResponse(response.IsSuccessStatusCode, message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException(ex, cancellationToken);
            }

            return new DataResponse(false, String.Empty);
        }

        /// <summary>
        /// Posts the email to login/forgotpassword without a connectivity check. With a non-empty
        /// body, any status except 500 returns a DataResponse that is true only for 200, carrying
        /// the parsed message. For 500 the message is parsed before the throw, so after reporting,
        /// the final return still carries it: a 500 with {"message":"x"} yields (false, "x"). An
        /// empty body yields (false, "").
        /// </summary>
        public async Task<DataResponse> ForgotPasswordAsync(string email, CancellationToken cancellationToken = default)
        {
            var message = string.Empty;

            try
            {
                string endpoint = $"{_apiBaseUrl}/login/forgotpassword";

                string body = JsonConvert.SerializeObject(new ForgotPasswordModel(email));

                using (var content = new StringContent(body, Encoding.UTF8, JSON_CONTENT_TYPE))
                using (HttpResponseMessage response = await _apiHttpClient.PostAsync(endpoint, content, cancellationToken))
                {
                    string result = await response.Content.ReadAsStringAsync();

                    if (!string.IsNullOrEmpty(result))
                    {
                        message = ParseString(result, MESSAGE_KEY);

                        if (response.StatusCode == HttpStatusCode.InternalServerError)
                        {
                            throw CreateExceptionWithResponseData(response, result);
                        }

                        return new DataResponse(response.StatusCode == HttpStatusCode.OK, message);
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException(ex, cancellationToken);
            }

            return new DataResponse(false, message);
        }

        /// <summary>
        /// Has no try/catch and no connectivity check, so network errors, cancellation and
        /// malformed JSON all propagate to the caller. The reply is read back as a
        /// RegisterUserModel only for its Message. An empty body deserializes to null and gives an
        /// empty message, with the flag taken from the 2xx status.
        /// </summary>
        public async Task<TextResponse> RegisterUserAsync(RegisterUserModel userToRegister, CancellationToken cancellationToken)
        {
            string endpoint = $"{_apiBaseUrl}/login/register";

            string body = JsonConvert.SerializeObject(userToRegister);

            using (var content = new StringContent(body, Encoding.UTF8, JSON_CONTENT_TYPE))
            using (HttpResponseMessage response = await _apiHttpClient.PostAsync(endpoint, content, cancellationToken))
            {
                string result = await response.Content.ReadAsStringAsync();

                var responseDeserialized = JsonConvert.DeserializeObject<RegisterUserModel>(result);

                return new TextResponse(response.IsSuccessStatusCode, responseDeserialized?.Message ?? string.Empty);
            }
        }

        //get weather by city code
        public async Task<List<Weather>> GetWeatherAsync(BaseEnd endTrip, bool isTrainSegment, CancellationToken cancellationToken)
        {
            // Starts as an empty list, not null. This list is what is returned when offline,
            // cancelled, unauthorized or after a caught exception, so in those cases callers
            // cannot tell the outcome from an empty forecast.
            var weatherResponse = new List<Weather>();
            try
            {
                if (WebApi.CheckActiveInternetConnection())
                {
                    // The city code goes into the path without URL encoding, and string.Format
                    // renders the bool as "True" or "False".
                    string endpoint = _apiBaseUrl + string.Format("/weather/{0}?train={1}", endTrip.CityCode, isTrainSegment);
                    using (HttpResponseMessage response = await _apiHttpClient.GetAsync(endpoint, cancellationToken))
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return weatherResponse;
                        }

                        string result = await response.Content.ReadAsStringAsync();

                        // On 404 a single placeholder Weather is built. Its Date is the first ten
                        // characters of endTrip.Date (a yyyy-MM-dd prefix) followed by
                        // "T00:00+00:00", which is midnight UTC of that day. A Date shorter than
                        // ten characters makes Substring throw; that is reported and the empty
                        // list is returned.
                        if (response.IsSuccessStatusCode)
                        {
                            weatherResponse = JsonConvert.DeserializeObject<List<Weather>>(result);
                        }
                        else if (response.StatusCode == HttpStatusCode.NotFound)
                        {
                            //no data by city code, pass the end date of weather only with no data
                            weatherResponse = new List<Weather>() { new Weather() { Date = endTrip.Date.Substring(0, 10) + "T00:00+00:00" } };
                        }
                        else if (response.StatusCode != HttpStatusCode.Unauthorized)
                        {
                            throw CreateExceptionWithResponseData(response, result);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException(ex, cancellationToken);
            }

            return weatherResponse;
        }

        /// <summary>
        /// Loads the current trips and stamps the collection with the cached user's id, or with an
        /// empty string when there is no cache or no user. Returns null when offline, cancelled,
        /// unauthorized or after a reported failure.
        /// </summary>
        public async Task<TripCollection> GetTripsAsync(CancellationToken cancellationToken)
        {
            TripCollection tripCollection = null;
            try
            {
                if (CheckActiveInternetConnection())
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return null;
                    }

                    string endpoint = _apiBaseUrl + "/trip/current";
                    using (HttpResponseMessage response = await _apiHttpClient.GetAsync(endpoint, cancellationToken))
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return null;
                        }

                        string responseContent = await response.Content.ReadAsStringAsync();
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return null;
                        }

                        if (response.IsSuccessStatusCode)
                        {
                            tripCollection = JsonConvert.DeserializeObject<TripCollection>(responseContent);
                            // A JSON "null" body leaves tripCollection null, and this assignment
                            // then throws NullReferenceException, which the catch reports.
                            tripCollection.UserId = DataCache.Instance?.User?.UserId ?? string.Empty;
                        }
                        else if (response.StatusCode != HttpStatusCode.Unauthorized)
                        {
                            throw CreateExceptionWithResponseData(response, responseContent);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Makes the method return null after any caught exception, whatever had been
                // assigned to tripCollection before the throw.
                tripCollection = null;
                HandleException(ex, cancellationToken);
            }

            return tripCollection;
        }

        /// <summary>
        /// Fetches the trips under the test/checkin/flight path, appended to the base URL without a
        /// leading slash. Returns the deserialized sequence, or null when offline, cancelled,
        /// unauthorized or after a reported failure.
        /// </summary>
        public async Task<IEnumerable<Trip>> GetFlightCheckinTripsAsync(CancellationToken cancellationToken)
        {
            IEnumerable<Trip> tripCollection = null;
            try
            {
                if (CheckActiveInternetConnection())
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return null;
                    }

                    string endpoint = _apiBaseUrl + "test/checkin/flight";
                    using (HttpResponseMessage response = await _apiHttpClient.GetAsync(endpoint, cancellationToken))
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return null;
                        }

                        string responseContent = await response.Content.ReadAsStringAsync();
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return null;
                        }

                        if (response.IsSuccessStatusCode)
                        {
                            tripCollection = JsonConvert.DeserializeObject<IEnumerable<Trip>>(responseContent);
                        }
                        else if (response.StatusCode != HttpStatusCode.Unauthorized)
                        {
                            throw CreateExceptionWithResponseData(response, responseContent);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException(ex, cancellationToken);
            }

            return tripCollection;
        }

        //return a list of all user trips
        public async Task<TripCollection> GetSummariesTripAsync(CancellationToken cancellationToken, string userId)
        {
            // The server returns a bare array here, so it is wrapped in a new TripCollection
            // tagged with the requested userId, not the cached user's id. userId goes into the
            // path without URL encoding. The catch resets the result to null.
            TripCollection tripCollection = null;
            try
            {
                if (CheckActiveInternetConnection())
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return null;
                    }

                    string endpoint = _apiBaseUrl + "/trip/summary/" + userId;
                    using (HttpResponseMessage response = await _apiHttpClient.GetAsync(endpoint, cancellationToken))
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return null;
                        }

                        string responseContent = await response.Content.ReadAsStringAsync();
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return null;
                        }

                        if (response.IsSuccessStatusCode)
                        {
                            var trips = JsonConvert.DeserializeObject<Trip[]>(responseContent);

                            tripCollection = new TripCollection()
                            {
                                Trips = trips,
                                UserId = userId
                            };
                        }
                        else if (response.StatusCode != HttpStatusCode.Unauthorized)
                        {
                            throw CreateExceptionWithResponseData(response, responseContent);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                tripCollection = null;
                HandleException(ex, cancellationToken);
            }

            return tripCollection;
        }

        //return a list of the user's previous trips
        public async Task<TripCollection> GetSummariesPreviousTripsAsync(CancellationToken cancellationToken, string userId)
        {
            // Same flow as the all-trips summary, but for the previous-trips path with userId
            // URL-encoded. The collection is only assigned after deserialization succeeds, so a
            // failure returns null.
            TripCollection tripCollection = null;
            try
            {
                if (CheckActiveInternetConnection())
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return null;
                    }

                    string endpoint = _apiBaseUrl + $"/trip/previous//{WebUtility.UrlEncode(userId)}";
                    using (HttpResponseMessage response = await _apiHttpClient.GetAsync(endpoint, cancellationToken))
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return null;
                        }

                        string responseContent = await response.Content.ReadAsStringAsync();
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return null;
                        }

                        if (response.IsSuccessStatusCode)
                        {
                            var trips = JsonConvert.DeserializeObject<Trip[]>(responseContent);

                            tripCollection = new TripCollection()
                            {
                                Trips = trips,
                                UserId = userId
                            };
                        }
                        else if (response.StatusCode != HttpStatusCode.Unauthorized)
                        {
                            throw CreateExceptionWithResponseData(response, responseContent);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException(ex, cancellationToken);
            }

            return tripCollection;
        }

        /// <summary>
        /// Returns the User for the tokens sent in the headers, or null when offline, cancelled,
        /// unauthorized or after a reported failure.
        /// </summary>
        public async Task<User> GetUserAsync(CancellationToken cancellationToken)
        {
            User user = null;
            try
            {
                if (CheckActiveInternetConnection())
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return null;
                    }

                    string endpoint = _apiBaseUrl + "/user";
                    using (HttpResponseMessage response = await _apiHttpClient.GetAsync(endpoint, cancellationToken))
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return null;
                        }

                        string responseContent = await response.Content.ReadAsStringAsync();
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return null;
                        }

                        if (response.IsSuccessStatusCode)
                        {
                            user = JsonConvert.DeserializeObject<User>(responseContent);
                        }
                        else if (response.StatusCode != HttpStatusCode.Unauthorized)
                        {
                            throw CreateExceptionWithResponseData(response, responseContent);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException(ex, cancellationToken);
            }

            return user;
        }

        /// <summary>
        /// Returns the tools for the given type, URL-encoded into the query. A success needs a
        /// non-blank body: a 2xx with a blank body falls into the else branch and, since it is not
        /// 401, is thrown and reported, leaving the empty InfoToolsResponse. Cancellation returns
        /// null, while offline and failures return the empty object.
        /// </summary>
        public async Task<InfoToolsResponse> GetToolsAsync(string type, CancellationToken cancellationToken)
        {
            var infoToolsResponse = new InfoToolsResponse();

            try
            {
                if (CheckActiveInternetConnection())
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return null;
                    }

                    string endpoint = _apiBaseUrl + "/info/tools?type=" + WebUtility.UrlEncode(type);
                    using (HttpResponseMessage response = await _apiHttpClient.GetAsync(endpoint, cancellationToken))
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return null;
                        }

                        string responseContent = await response.Content.ReadAsStringAsync();
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return null;
                        }

                        if (response.IsSuccessStatusCode && !string.IsNullOrWhiteSpace(responseContent))
                        {
                            List<InfoTools> infoTools = JsonConvert.DeserializeObject<List<InfoTools>>(responseContent);
                            infoToolsResponse.InfoTools = infoTools.ToArray();
                            // The type is copied from the request, so the caller can tell which
                            // category a response belongs to.
                            infoToolsResponse.Type = type;

                            return infoToolsResponse;
                        }
                        else if (response.StatusCode != HttpStatusCode.Unauthorized)
                        {
                            throw CreateExceptionWithResponseData(response, responseContent);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException(ex, cancellationToken);
            }

            return infoToolsResponse;
        }

        /// <summary>
        /// There is no cancellation check before the request is sent, and none after the body is
        /// read. Only the arrival of the response is checked. Returns the vendors or null.
        /// </summary>
        public async Task<Vendors> GetVendorsAsync(CancellationToken cancellationToken)
        {
            Vendors vendorCollection = null;

            try
            {
                if (CheckActiveInternetConnection())
                {
                    string endpoint = _apiBaseUrl + "/profile/vendors";
                    using (HttpResponseMessage response = await _apiHttpClient.GetAsync(endpoint, cancellationToken))
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return null;
                        }

                        string responseContent = await response.Content.ReadAsStringAsync();

                        if (response.IsSuccessStatusCode)
                        {
                            vendorCollection = JsonConvert.DeserializeObject<Vendors>(responseContent);
                        }
                        else if (response.StatusCode != HttpStatusCode.Unauthorized)
                        {
                            throw CreateExceptionWithResponseData(response, responseContent);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException(ex, cancellationToken);
            }

            return vendorCollection;

        }

        /// <summary>
        /// Same shape as GetPreferredHotelsAsync but on the office path; both deserialize into
        /// LocationResponse and return null when offline, cancelled, unauthorized or after a
        /// reported failure.
        /// </summary>
        public async Task<LocationResponse> GetOfficeLocationsAsync(CancellationToken cancellationToken)
        {
            LocationResponse officeLocations = null;

            try
            {
                if (CheckActiveInternetConnection())
                {
                    string endpoint = $"{_apiBaseUrl}/location/office";
                    using (HttpResponseMessage response = await _apiHttpClient.GetAsync(endpoint, cancellationToken))
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return null;
                        }

                        string responseContent = await response.Content.ReadAsStringAsync();

                        if (response.IsSuccessStatusCode)
                        {
                            officeLocations = JsonConvert.DeserializeObject<LocationResponse>(responseContent);
                        }
                        else if (response.StatusCode != HttpStatusCode.Unauthorized)
                        {
                            throw CreateExceptionWithResponseData(response, responseContent);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException(ex, cancellationToken);
            }

            return officeLocations;
        }

        /// <summary>
        /// Returns preferred hotel locations or null. Cancellation is checked only once, when the
        /// response arrives, not after the body is read.
        /// </summary>
        public async Task<LocationResponse> GetPreferredHotelsAsync(CancellationToken cancellationToken)
        {
            LocationResponse preferredHotels = null;

            try
            {
                if (CheckActiveInternetConnection())
                {
                    string endpoint = $"{_apiBaseUrl}/location/hotel";
                    using (HttpResponseMessage response = await _apiHttpClient.GetAsync(endpoint, cancellationToken))
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return null;
                        }

                        string responseContent = await response.Content.ReadAsStringAsync();

                        if (response.IsSuccessStatusCode)
                        {
                            preferredHotels = JsonConvert.DeserializeObject<LocationResponse>(responseContent);
                        }
                        else if (response.StatusCode != HttpStatusCode.Unauthorized)
                        {
                            throw CreateExceptionWithResponseData(response, responseContent);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException(ex, cancellationToken);
            }

            return preferredHotels;
        }

        public async Task<NewsResponse> GetNewsAsync(CancellationToken cancellationToken)
        {
            NewsResponse newsResponse = null;

            try
            {
                if (CheckActiveInternetConnection())
                {
                    string endpoint = $"{_apiBaseUrl}/news";
                    using (HttpResponseMessage response = await _apiHttpClient.GetAsync(endpoint, cancellationToken))
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return null;
                        }

                        string responseContent = await response.Content.ReadAsStringAsync();

                        if (response.IsSuccessStatusCode)
                        {
                            // Makes Newtonsoft convert each parsed DateTime to DateTimeKind.Utc
                            // instead of keeping the kind implied by the JSON text.
                            var jsonSettings = new JsonSerializerSettings()
                            {
                                DateTimeZoneHandling = DateTimeZoneHandling.Utc
                            };

                            newsResponse = JsonConvert.DeserializeObject<NewsResponse>(responseContent, jsonSettings);
                        }
                        else if (response.StatusCode != HttpStatusCode.Unauthorized)
                        {
                            throw CreateExceptionWithResponseData(response, responseContent);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException(ex, cancellationToken);
            }

            return newsResponse;
        }

        /// <summary>
        /// GET on the same profile path that AddUpdateMembershipsAsync posts to. A 404 is handled
        /// like 401: the method returns null and nothing is reported.
        /// </summary>
        public async Task<Memberships> GetMembershipsAsync(CancellationToken cancellationToken)
        {
            Memberships memberships = null;

            try
            {
                if (CheckActiveInternetConnection())
                {
                    string endpoint = $"{_apiBaseUrl}/profile";
                    using (HttpResponseMessage response = await _apiHttpClient.GetAsync(endpoint, cancellationToken))
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return null;
                        }

                        string responseContent = await response.Content.ReadAsStringAsync();

                        if (response.IsSuccessStatusCode)
                        {
                            memberships = JsonConvert.DeserializeObject<Memberships>(responseContent);
                        }
                        else if (response.StatusCode != HttpStatusCode.NotFound &&
                                 response.StatusCode != HttpStatusCode.Unauthorized)
                        {
                            throw CreateExceptionWithResponseData(response, responseContent);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException(ex, cancellationToken);
            }

            return memberships;
        }

        /// <summary>
        /// Downloads a phrase's audio through the default client, so no API or user headers are
        /// attached, and stores it in a Phrases folder under ApplicationData. Each successful call
        /// writes a new file named by a fresh GUID with no extension, points FileName and LocalPath
        /// at it, and leaves any earlier file in place. Any non-success status, 401 included, is
        /// thrown and reported, and the phrase is left unchanged.
        /// </summary>
        public async Task DownloadAndSavePhrase(Phrase phrase, CancellationToken cancellationToken)
        {
            try
            {
                if (CheckActiveInternetConnection())
                {
                    // Audio is resolved against ServerBaseUrl by standard Uri rules: a relative
                    // path is combined with the base, while an absolute Audio URL replaces the
                    // base entirely.
                    using (HttpResponseMessage response = await _httpClient.GetAsync(new Uri(new Uri(ServerBaseUrl), phrase.Audio).AbsoluteUri, cancellationToken))
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return;
                        }

                        if (response.IsSuccessStatusCode)
                        {
                            byte[] fileContents = await response.Content.ReadAsByteArrayAsync();
                            if (cancellationToken.IsCancellationRequested)
                            {
                                return;
                            }

                            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                                                                 "Phrases");

                            // CreateDirectory does nothing when the folder already exists, so it
                            // can run on every download without a separate existence check.
                            Directory.CreateDirectory(path);

                            string fileName = Guid.NewGuid().ToString();
                            string localFilePath = Path.Combine(path, fileName);

                            File.WriteAllBytes(localFilePath, fileContents);

                            phrase.FileName = fileName;
                            phrase.LocalPath = localFilePath;
                            // The phrase fields are set only after WriteAllBytes returns, so a
                            // failed write throws first and leaves HasBeenDownloaded unchanged.
                            phrase.HasBeenDownloaded = true;
                        }
                        else
                        {
                            throw CreateExceptionWithResponseData(response);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException(ex, cancellationToken);
            }
        }

        /// <summary>
        /// Returns only the "url" field of the privacy reply. The result is an empty string when
        /// offline, on an empty body, on 401 or after a reported failure.
        /// </summary>
        public async Task<string> GetPrivacyPolicyAsync(CancellationToken cancellationToken)
        {
            try
            {
                if (CheckActiveInternetConnection())
                {
                    string endpoint = $"{_apiBaseUrl}/info/privacy";
                    using (HttpResponseMessage response = await _apiHttpClient.GetAsync(endpoint, cancellationToken))
                    {
                        string responseContent = await response.Content.ReadAsStringAsync();

                        if (response.IsSuccessStatusCode)
                        {
                            if (!string.IsNullOrEmpty(responseContent))
                            {
                                // ParseString returns "" when the key is absent, so a body without
                                // "url" also yields an empty string.
                                return ParseString(responseContent, URL_KEY);
                            }
                        }
                        else if (response.StatusCode != HttpStatusCode.Unauthorized)
                        {
                            throw CreateExceptionWithResponseData(response, responseContent);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException(ex, cancellationToken);
            }

            return string.Empty;
        }

        /// <summary>
        /// Posts the feedback text and returns the server's "message", or an empty string if there
        /// is none. The status code is not inspected, so an error reply that carries a message is
        /// returned the same way as a success.
        /// </summary>
        public async Task<string> SendFeedbackAsync(string feedback, CancellationToken cancellationToken)
        {
            try
            {
                string body = JsonConvert.SerializeObject(new FeedbackRequest { Feedback = feedback });

                if (CheckActiveInternetConnection())
                {
                    string endpoint = $"{_apiBaseUrl}/feedback";
                    using (var content = new StringContent(body, Encoding.UTF8, JSON_CONTENT_TYPE))
                    using (HttpResponseMessage response = await _apiHttpClient.PostAsync(endpoint, content, cancellationToken))
                    {
                        string result = await response.Content.ReadAsStringAsync();
                        if (!string.IsNullOrEmpty(result))
                        {
                            string message = ParseString(result, MESSAGE_KEY);
                            if (!string.IsNullOrEmpty(message))
                            {
                                return message;
                            }
                        }

                        return string.Empty;
                    }
                }
                else
                {
                    // Offline returns the localized NoInternetAlert text instead of an empty
                    // string, so the caller receives readable text in that case.
                    return NoInternetAlert;
                }
            }
            catch (Exception ex)
            {
                HandleException(ex, cancellationToken);
            }

            return string.Empty;
        }


        /// <summary>
        /// Parses the body as a JSON object and returns the key's value as text, or "" when the key
        /// is absent. Text that is not a JSON object makes JObject.Parse throw JsonReaderException.
        /// Each caller in this class calls it inside a try.
        /// </summary>
        private static string ParseString(string responseContent, string key)
        {
            var jsonObject = JObject.Parse(responseContent);

            return jsonObject[key]?.ToString() ?? "";
        }

        /// <summary>
        /// PUT to share/update, returning a tuple. It starts as (false, AnUnknownErrorOccurred),
        /// which is kept when offline or when anything throws, including an empty or non-JSON body,
        /// because the body is always parsed. Otherwise success means exactly 200, and the message
        /// is taken from the body on any status.
        /// </summary>
        internal async Task<(bool Success, string Message)> UpdateShareAsync(UpdateShareRequest updateShareRequest, CancellationToken cancellationToken)
        {
            var result = (false, AnUnknownErrorOccurred);

            try
            {
                string body = JsonConvert.SerializeObject(updateShareRequest);

                if (CheckActiveInternetConnection())
                {
                    string endpoint = $"{_apiBaseUrl}/share/update";

                    using (var content = new StringContent(body, Encoding.UTF8, JSON_CONTENT_TYPE))
                    using (HttpResponseMessage response = await _apiHttpClient.PutAsync(endpoint, content, cancellationToken))
                    {
                        var message = ParseString(await response.Content.ReadAsStringAsync(), MESSAGE_KEY);
                        var success = response.StatusCode == HttpStatusCode.OK;

                        result = (success, message);
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException(ex, cancellationToken);
            }

            return result;
        }

        /// <summary>
        /// Posts a share and returns (success, shared trips, message). On 201 the body is read as
        /// the created shares; on any other status only its "message" is taken. Offline or after an
        /// outer exception, the result is (false, empty array, "").
        /// </summary>
        public async Task<Tuple<bool, IEnumerable<SharedTrip>, string>> ShareNewTrip(ShareTrip shareTrip, CancellationToken cancellationToken)
        {
            IEnumerable<SharedTrip> sharedTripResults = new SharedTrip[0];
            string message = string.Empty;
            bool success = false;

            try
            {
                string body = JsonConvert.SerializeObject(shareTrip);

                if (CheckActiveInternetConnection())
                {
                    string endpoint = $"{_apiBaseUrl}/share";
                    using (var content = new StringContent(body, Encoding.UTF8, JSON_CONTENT_TYPE))
                    using (HttpResponseMessage response = await _apiHttpClient.PostAsync(endpoint, content, cancellationToken))
                    {
                        // Success is fixed as soon as the response arrives, so a cancellation
                        // after that still returns the real status flag with no trips and no
                        // message.
                        success = response.StatusCode == HttpStatusCode.Created;

                        if (cancellationToken.IsCancellationRequested)
                        {
                            return new Tuple<bool, IEnumerable<SharedTrip>, string>(success, sharedTripResults, string.Empty);
                        }

                        string result = await response.Content.ReadAsStringAsync();

                        if (cancellationToken.IsCancellationRequested)
                        {
                            return new Tuple<bool, IEnumerable<SharedTrip>, string>(success, sharedTripResults, string.Empty);
                        }

                        if (!string.IsNullOrEmpty(result))
                        {
                            // This inner try keeps parsing failures from changing success. A 201
                            // whose body cannot be read still returns true with an empty array,
                            // and the error is sent in the background with the raw body attached
                            // under "response".
                            try
                            {
                                if (response.StatusCode == HttpStatusCode.Created)
                                {
                                    sharedTripResults = JsonConvert.DeserializeObject<IEnumerable<SharedTrip>>(result).ToArray();
                                }
                                else
                                {
                                    message = ParseString(result, MESSAGE_KEY);
                                }
                            }
                            catch (Exception ex)
                            {
                                ex.Data.Add("response", result);
                                ExceptionHandler.Instance.SendInBackground(ex);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException(ex, cancellationToken);
            }

            return new Tuple<bool, IEnumerable<SharedTrip>, string>(success, sharedTripResults, message);
        }

        /// <summary>
        /// Deletes one share, with the id URL-encoded into the path. Success means exactly 200, and
        /// the body's "message" is returned on any status. Offline, cancelled or failed calls
        /// return the initial unsuccessful TextResponse.
        /// </summary>
        public async Task<TextResponse> DeleteShareTripAsync(string sharedId, CancellationToken cancellationToken)
        {
            TextResponse result = new TextResponse(false);

            try
            {
                if (CheckActiveInternetConnection())
                {
                    string endpoint = _apiBaseUrl + string.Format("/share/{0}", WebUtility.UrlEncode(sharedId));

                    if (cancellationToken.IsCancellationRequested)
                    {
                        return result;
                    }

                    using (HttpResponseMessage response = await _apiHttpClient.DeleteAsync(endpoint, cancellationToken))
                    {
                        string responseContent = await response.Content.ReadAsStringAsync();

                        bool success = response.StatusCode == HttpStatusCode.OK;
                        string message = string.Empty;

                        if (!string.IsNullOrEmpty(responseContent))
                        {
                            message = ParseString(responseContent, MESSAGE_KEY);
                        }

                        result = new TextResponse(success, message);
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException(ex, cancellationToken);
            }

            return result;
        }

        /// <summary>
        /// Requests cancellation of the booking identified by the locator, URL-encoded into the
        /// path.
        /// </summary>
        public async Task<bool> RequestCancelTripAsync(string pnrLocator, CancellationToken cancellationToken)
        {
            try
            {
                if (CheckActiveInternetConnection())
                {
                    string endpoint = _apiBaseUrl + string.Format("/trip/cancel/{0}", WebUtility.UrlEncode(pnrLocator));

                    if (cancellationToken.IsCancellationRequested)
                    {
                        return false;
                    }

                    using (HttpResponseMessage response = await _apiHttpClient.DeleteAsync(endpoint, cancellationToken))
                    {
                        // Only 202 Accepted counts as success, so even 200 or 204 returns false;
                        // the response body is never read.
                        return response.StatusCode == HttpStatusCode.Accepted;
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException(ex, cancellationToken);
            }

            return false;
        }

        /// <summary>
        /// Returns a SharedUserSummariesResponse object in every case. Cancellation, offline, 401
        /// and failures all give the object as constructed, with UserSummary left unset.
        /// </summary>
        public async Task<SharedUserSummariesResponse> GetSharedUserSummaries(CancellationToken cancellationToken)
        {
            SharedUserSummariesResponse userSummaries = new SharedUserSummariesResponse();

            try
            {
                if (CheckActiveInternetConnection())
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return userSummaries;
                    }

                    string endpoint = _apiBaseUrl + "/user/summaries";
                    using (HttpResponseMessage response = await _apiHttpClient.GetAsync(endpoint, cancellationToken))
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return userSummaries;
                        }

                        string responseContent = await response.Content.ReadAsStringAsync();
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return userSummaries;
                        }

                        if (response.IsSuccessStatusCode)
                        {
                            var sharedUserSummaries = JsonConvert.DeserializeObject<List<SharedUserSummary>>(responseContent);
                            userSummaries.UserSummary = sharedUserSummaries.ToArray();
                        }
                        else if (response.StatusCode != HttpStatusCode.Unauthorized)
                        {
                            throw CreateExceptionWithResponseData(response, responseContent);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException(ex, cancellationToken);
            }

            return userSummaries;
        }
        /// <summary>
        /// Same flow as GetSharedUserSummaries, but for the arranged path. A JSON "null" body makes
        /// ToArray throw; that is reported and UserSummary stays unset.
        /// </summary>
        public async Task<ArrangedUserSummariesResponse> GetArrangedUserSummaries(CancellationToken cancellationToken)
        {
            ArrangedUserSummariesResponse userSummaries = new ArrangedUserSummariesResponse();

            try
            {
                if (CheckActiveInternetConnection())
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return userSummaries;
                    }

                    string endpoint = _apiBaseUrl + "/user/arranged";
                    using (HttpResponseMessage response = await _apiHttpClient.GetAsync(endpoint, cancellationToken))
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return userSummaries;
                        }

                        string responseContent = await response.Content.ReadAsStringAsync();
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return userSummaries;
                        }

                        if (response.IsSuccessStatusCode)
                        {
                            var sharedUserSummaries = JsonConvert.DeserializeObject<List<ArrangedUserSummary>>(responseContent);
                            userSummaries.UserSummary = sharedUserSummaries.ToArray();
                        }
                        else if (response.StatusCode != HttpStatusCode.Unauthorized)
                        {
                            throw CreateExceptionWithResponseData(response, responseContent);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException(ex, cancellationToken);
            }

            return userSummaries;
        }

        /// <summary>
        /// Copies the listed notification types into Types. NotificationTypes here is the Dto type
        /// chosen by the alias among the usings. Every exit returns the response object, possibly
        /// empty.
        /// </summary>
        public async Task<NotificationTypesResponse> GetNotificationsTypes(CancellationToken cancellationToken)
        {
            var notificationsTypes = new NotificationTypesResponse();

            try
            {
                if (CheckActiveInternetConnection())
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return notificationsTypes;
                    }

                    string endpoint = _apiBaseUrl + "/notification/type";
                    using (HttpResponseMessage response = await _apiHttpClient.GetAsync(endpoint, cancellationToken))
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return notificationsTypes;
                        }

                        string responseContent = await response.Content.ReadAsStringAsync();
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return notificationsTypes;
                        }

                        if (response.IsSuccessStatusCode)
                        {
                            var sharedUserSummaries = JsonConvert.DeserializeObject<List<NotificationTypes>>(responseContent);
                            notificationsTypes.Types = sharedUserSummaries.ToArray();
                        }
                        else if (response.StatusCode != HttpStatusCode.Unauthorized)
                        {
                            throw CreateExceptionWithResponseData(response, responseContent);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException(ex, cancellationToken);
            }

            return notificationsTypes;
        }


        /// <summary>
        /// GET on notification/setting, the path SavePushNotificationSettingsAsync posts to. The
        /// list is copied into Settings, and the empty response object is returned when offline,
        /// cancelled, unauthorized or after a failure.
        /// </summary>
        public async Task<PushNotificationSettingsResponse> GetPushNotificationsSettings(CancellationToken cancellationToken)
        {
            var notificationsSettings = new PushNotificationSettingsResponse();

            try
            {
                if (CheckActiveInternetConnection())
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return notificationsSettings;
                    }

                    string endpoint = _apiBaseUrl + "/notification/setting";
                    using (HttpResponseMessage response = await _apiHttpClient.GetAsync(endpoint, cancellationToken))
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return notificationsSettings;
                        }

                        string responseContent = await response.Content.ReadAsStringAsync();
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return notificationsSettings;
                        }

                        if (response.IsSuccessStatusCode)
                        {
                            var sharedUserSummaries = JsonConvert.DeserializeObject<List<PushNotificationSetting>>(responseContent);
                            notificationsSettings.Settings = sharedUserSummaries.ToArray();
                        }
                        else if (response.StatusCode != HttpStatusCode.Unauthorized)
                        {
                            throw CreateExceptionWithResponseData(response, responseContent);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException(ex, cancellationToken);
            }

            return notificationsSettings;
        }

        /// <summary>
        /// Same flow as the push settings loader, but on notification/email, the path
        /// SaveEmailNotificationSettingsAsync posts to.
        /// </summary>
        public async Task<EmailNotificationSettingsResponse> GetEmailNotificationsSettings(CancellationToken cancellationToken)
        {
            var notificationsSettings = new EmailNotificationSettingsResponse();

            try
            {
                if (CheckActiveInternetConnection())
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return notificationsSettings;
                    }

                    string endpoint = _apiBaseUrl + "/notification/email";
                    using (HttpResponseMessage response = await _apiHttpClient.GetAsync(endpoint, cancellationToken))
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return notificationsSettings;
                        }

                        string responseContent = await response.Content.ReadAsStringAsync();
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return notificationsSettings;
                        }

                        if (response.IsSuccessStatusCode)
                        {
                            var sharedUserSummaries = JsonConvert.DeserializeObject<List<EmailNotificationSetting>>(responseContent);
                            notificationsSettings.Settings = sharedUserSummaries.ToArray();
                        }
                        else if (response.StatusCode != HttpStatusCode.Unauthorized)
                        {
                            throw CreateExceptionWithResponseData(response, responseContent);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException(ex, cancellationToken);
            }

            return notificationsSettings;
        }

        /// <summary>
        /// Unlike the other settings loaders, the body is deserialized straight into the response
        /// type, replacing the initial empty object. A JSON "null" body therefore returns null,
        /// while the other exits return the empty object.
        /// </summary>
        public async Task<CalendarSubscriptionSettingsResponse> GetCalendarSubscriptionSettings(CancellationToken cancellationToken)
        {
            var settings = new CalendarSubscriptionSettingsResponse();

            try
            {
                if (CheckActiveInternetConnection())
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return settings;
                    }

                    string endpoint = _apiBaseUrl + "/calendar/settings";
                    using (HttpResponseMessage response = await _apiHttpClient.GetAsync(endpoint, cancellationToken))
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return settings;
                        }

                        string responseContent = await response.Content.ReadAsStringAsync();
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return settings;
                        }

                        if (response.IsSuccessStatusCode)
                        {
                            settings = JsonConvert.DeserializeObject<CalendarSubscriptionSettingsResponse>(responseContent);
                        }
                        else if (response.StatusCode != HttpStatusCode.Unauthorized)
                        {
                            throw CreateExceptionWithResponseData(response, responseContent);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException(ex, cancellationToken);
            }

            return settings;
        }

        /// <summary>
        /// Sends the alert ids to the notification path with PUT. The id list is built before the
        /// connectivity check, so a null array or a null element throws there, is reported and
        /// returns false.
        /// </summary>
        public async Task<bool> SetAlertsAsRead(Alert[] alerts, CancellationToken cancellationToken)
        {
            try
            {
                string body = JsonConvert.SerializeObject(new StringArrayRequest
                {
                    Values = alerts.Select(al => al.AlertId).ToArray()
                });

                if (CheckActiveInternetConnection())
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return false;
                    }

                    string endpoint = _apiBaseUrl + "/notification";
                    using (var content = new StringContent(body, Encoding.UTF8, JSON_CONTENT_TYPE))
                    using (HttpResponseMessage response = await _apiHttpClient.PutAsync(endpoint, content, cancellationToken))
                    {
                        // Only the 2xx flag is returned; the body is not read, and a failed status
                        // is not reported.
                        return response.IsSuccessStatusCode;
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException(ex, cancellationToken);
            }

            return false;
        }

        /// <summary>
        /// Sends acceptance or refusal of a share with PUT to share, the path that ShareNewTrip
        /// posts to. A 2xx returns true with the body's message if there is one. A 401 returns
        /// false without reporting, and other statuses are thrown and reported.
        /// </summary>
        public async Task<DataResponse> RespondToShareRequestAsync(string sharedId, bool accepted, CancellationToken cancellationToken)
        {
            try
            {
                string body = JsonConvert.SerializeObject(new RespondInvitation
                {
                    SharedId = sharedId,
                    Accepted = accepted
                });

                if (cancellationToken.IsCancellationRequested)
                {
                    return new DataResponse(false, String.Empty);
                }

                if (CheckActiveInternetConnection())
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return new DataResponse(false, String.Empty);
                    }

                    string endpoint = $"{_apiBaseUrl}/share";
                    using (var content = new StringContent(body, Encoding.UTF8, JSON_CONTENT_TYPE))
                    using (HttpResponseMessage response = await _apiHttpClient.PutAsync(endpoint, content, cancellationToken))
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return new DataResponse(false, String.Empty);
                        }

                        string result = await response.Content.ReadAsStringAsync();

                        if (response.IsSuccessStatusCode)
                        {
                            if (!string.IsNullOrEmpty(result))
                            {
                                string message = ParseString(result, MESSAGE_KEY);
                                if (!string.IsNullOrEmpty(message))
                                {
                                    return new DataResponse(true, message);
                                }
                            }

                            return new DataResponse(true, string.Empty);
                        }
                        else if (response.StatusCode != HttpStatusCode.Unauthorized)
                        {
                            throw CreateExceptionWithResponseData(response, result);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException(ex, cancellationToken);
            }

            return new DataResponse(false, String.Empty);
        }

        /// <summary>
        /// A null params array returns false at once without reporting, while an empty array still
        /// sends a request with an empty id list. Offline returns the localized ConnectionError
        /// text as the message, unlike most methods, which return an empty one.
        /// </summary>
        public async Task<DataResponse> DeleteAlertsAsync(CancellationToken cancellationToken, params Alert[] alerts)
        {
            if (alerts == null)
            {
                return new DataResponse(false, String.Empty);
            }

            try
            {
                if (!CheckActiveInternetConnection())
                {
                    return new DataResponse(false, ConnectionError);
                }

                string body = JsonConvert.SerializeObject(new StringArrayRequest
                {
                    Values = alerts.Select(a => a.AlertId).ToArray()
                });

                if (cancellationToken.IsCancellationRequested)
                {
                    return new DataResponse(false, String.Empty);
                }

                string endpoint = _apiBaseUrl + "/notification";
                // A DELETE with a JSON body uses the CustomHttpClient overload that takes content;
                // the ids travel in the body, not in the path.
                using (var content = new StringContent(body, Encoding.UTF8, JSON_CONTENT_TYPE))
                using (HttpResponseMessage response = await _apiHttpClient.DeleteAsync(endpoint, content, cancellationToken))
                {
                    // The result carries only the 2xx flag, with no message, and a failed status
                    // is not reported.
                    return new DataResponse(response.IsSuccessStatusCode, String.Empty);
                }
            }
            catch (Exception ex)
            {
                HandleException(ex, cancellationToken);
            }

            return new DataResponse(false, String.Empty);
        }

        /// <summary>
        /// Returns true only when Xamarin.Essentials reports NetworkAccess.Internet. Local,
        /// ConstrainedInternet, None and Unknown all count as offline, and the callers then skip
        /// their request.
        /// </summary>
        public static bool CheckActiveInternetConnection()
        {
            return Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet;
        }

        /// <summary>
        /// Wraps the single setting in a one-element list before posting. Any non-2xx status, 401
        /// included, is thrown and reported, and the method returns false.
        /// </summary>
        public async Task<bool> SavePushNotificationSettingsAsync(PushNotificationSetting notificationsSetting, CancellationToken cancellationToken)
        {
            try
            {
                string body = JsonConvert.SerializeObject(new List<PushNotificationSetting>{notificationsSetting});

                if (cancellationToken.IsCancellationRequested)
                {
                    return false;
                }

                if (CheckActiveInternetConnection())
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return false;
                    }

                    string endpoint = _apiBaseUrl + "/notification/setting";
                    using (var content = new StringContent(body, Encoding.UTF8, JSON_CONTENT_TYPE))
                    using (HttpResponseMessage response = await _apiHttpClient.PostAsync(endpoint, content, cancellationToken))
                    {
                        if (!response.IsSuccessStatusCode)
                        {
                            throw CreateExceptionWithResponseData(response);
                        }

                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException(ex, cancellationToken);
            }

            return false;
        }

        /// <summary>
        /// Same flow as the push variant, but posts a one-element list of email settings to
        /// notification/email.
        /// </summary>
        public async Task<bool> SaveEmailNotificationSettingsAsync(EmailNotificationSetting notificationsSetting, CancellationToken cancellationToken)
        {
            try
            {
                string body = JsonConvert.SerializeObject(new List<EmailNotificationSetting> { notificationsSetting });

                if (cancellationToken.IsCancellationRequested)
                {
                    return false;
                }

                if (CheckActiveInternetConnection())
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return false;
                    }

                    string endpoint = _apiBaseUrl + "/notification/email";
                    using (var content = new StringContent(body, Encoding.UTF8, JSON_CONTENT_TYPE))
                    using (HttpResponseMessage response = await _apiHttpClient.PostAsync(endpoint, content, cancellationToken))
                    {
                        if (!response.IsSuccessStatusCode)
                        {
                            throw CreateExceptionWithResponseData(response);
                        }

                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException(ex, cancellationToken);
            }

            return false;
        }


        /// <summary>
        /// Posts {"email": value}; the anonymous object's property name becomes the JSON key.
        /// </summary>
        public async Task<bool> SaveCalendarSubscriptionSetting(string email, CancellationToken token)
        {
            var success = false;
            try
            {
                if (CheckActiveInternetConnection())
                {
                    if (token.IsCancellationRequested)
                    {
                        return false;
                    }

                    string endpoint = _apiBaseUrl + "/calendar/settings";
                    string body = JsonConvert.SerializeObject(new { email });
                    using (var content = new StringContent(body, Encoding.UTF8, JSON_CONTENT_TYPE))
                    using (HttpResponseMessage response = await _apiHttpClient.PostAsync(endpoint, content, token))
                    {
                        // The 2xx flag is returned directly without throwing, so a failed status
                        // is not reported, unlike the delete counterpart.
                        success = response.IsSuccessStatusCode;
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException(ex, token);
            }

            return success;
        }

        /// <summary>
        /// Puts the uid in the query in Guid's default 36-character hyphenated form. A non-2xx
        /// status is thrown, reported and returns false.
        /// </summary>
        public async Task<bool> DeleteCalendarSubscriptionSetting(Guid uid, CancellationToken token)
        {
            var success = false;
            try
            {
                if (CheckActiveInternetConnection())
                {
                    if (token.IsCancellationRequested)
                    {
                        return false;
                    }

                    string endpoint = _apiBaseUrl + "/calendar/settings" + $"?uid={uid}";
                    using (HttpResponseMessage response = await _apiHttpClient.DeleteAsync(endpoint, token))
                    {
                        if (!response.IsSuccessStatusCode)
                        {
                            throw CreateExceptionWithResponseData(response);
                        }

                        success = true;
                    }

                }
            }
            catch (Exception ex)
            {
                HandleException(ex, token);
            }

            return success;
        }

        /// <summary>
        /// Registers the push token by POST on the notification path, the same path alerts use with
        /// PUT and DELETE. A non-2xx status is thrown, reported and returns false.
        /// </summary>
        public async Task<bool> SetPushToken(string pushToken, CancellationToken cancellationToken)
        {
            try
            {
                string body = JsonConvert.SerializeObject(new PushTokenRequest { PushToken = pushToken });

                if (cancellationToken.IsCancellationRequested)
                {
                    return false;
                }

                if(CheckActiveInternetConnection())
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return false;
                    }

                    string endpoint = _apiBaseUrl + "/notification";
                    using (var content = new StringContent(body, Encoding.UTF8, JSON_CONTENT_TYPE))
                    using (HttpResponseMessage response = await _apiHttpClient.PostAsync(endpoint, content, cancellationToken))
                    {
                        if (!response.IsSuccessStatusCode)
                        {
                            throw CreateExceptionWithResponseData(response);
                        }

                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException(ex, cancellationToken);
            }

            return false;
        }

        /// <summary>
        /// Fetches one page of invoice results, with the page number put into the query unchecked.
        /// Unlike most loaders, every non-2xx status, 401 included, is thrown and reported, and the
        /// caller gets null.
        /// </summary>
        public async Task<InvoiceSearchResultsPage> GetInvoices(int page, CancellationToken cancellationToken)
        {
            InvoiceSearchResultsPage invoices = null;

            try
            {
                if (CheckActiveInternetConnection())
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return invoices;
                    }

                    string endpoint = _apiBaseUrl + $"/invoice/?page={page}";

                    using (HttpResponseMessage response = await _apiHttpClient.GetAsync(endpoint, cancellationToken))
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return invoices;
                        }

                        string responseContent = await response.Content.ReadAsStringAsync();
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return invoices;
                        }

                        if (response.IsSuccessStatusCode)
                        {
                            invoices = JsonConvert.DeserializeObject<InvoiceSearchResultsPage>(responseContent);
                        }
                        else
                        {
                            throw CreateExceptionWithResponseData(response, responseContent);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException(ex, cancellationToken);
            }

            return invoices;
        }

        /// <summary>
        /// Downloads one invoice as raw bytes. A non-2xx status is thrown before the body is read,
        /// so no response content is attached to the report. Returns null when offline, cancelled
        /// or after a failure.
        /// </summary>
        public async Task<byte[]> GetInvoiceAsync(Guid uid, CancellationToken cancellationToken = default)
        {
            byte[] fileContents = null;

            try
            {
                if (CheckActiveInternetConnection())
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return null;
                    }

                    string endpoint = _apiBaseUrl + $"/invoice/{uid}";
                    using (HttpResponseMessage response = await _apiHttpClient.GetAsync(endpoint, cancellationToken))
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return null;
                        }

                        if (!response.IsSuccessStatusCode)
                        {
                            throw CreateExceptionWithResponseData(response);
                        }

                        fileContents = await response.Content.ReadAsByteArrayAsync();                        

                        return fileContents;
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException(ex, cancellationToken);
            }

            return fileContents;
        }

        /// <summary>
        /// Posts a DataAuditRequest for the event and returns the Uri from the reply. The status is
        /// not checked, so any body that deserializes is used. An empty body deserializes to null,
        /// reading Uri then throws, and after the report the empty string is returned.
        /// </summary>
        public async Task<string> RequestDataTermsUriAsync(EventId eventId, CancellationToken cancellationToken = default)
        {
            var uri = string.Empty;

            try
            {
                if (CheckActiveInternetConnection())
                {
                    string endpoint = _apiBaseUrl + "/data/terms";
                    string body = JsonConvert.SerializeObject(new DataAuditRequest(eventId));

                    using (var content = new StringContent(body, Encoding.UTF8, JSON_CONTENT_TYPE))
                    using (HttpResponseMessage response = await _apiHttpClient.PostAsync(endpoint, content, cancellationToken))
                    {
                        var termsResult = JsonConvert.DeserializeObject<DataTermsResponse>(await response.Content.ReadAsStringAsync());
                        uri = termsResult.Uri;
                        return uri;
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException(ex, cancellationToken);
            }

            return uri;
        }

        /// <summary>
        /// Maps the outcome to Result. It is Unknown when offline or after an exception, Success
        /// for 2xx, and Failure for any other status, 401 included; failures are not reported.
        /// </summary>
        public async Task<Result> RequestDataAuditAsync(DataAuditRequest dataAuditRequest, CancellationToken cancellationToken = default)
        {
            var result = Result.Unknown;

            try
            {
                if (CheckActiveInternetConnection())
                {
                    string endpoint = _apiBaseUrl + "/data/audit";
                    string body = JsonConvert.SerializeObject(dataAuditRequest);

                    using (var content = new StringContent(body, Encoding.UTF8, JSON_CONTENT_TYPE))
                    using (HttpResponseMessage response = await _apiHttpClient.PostAsync(endpoint, content, cancellationToken))
                    {
                        result = response.IsSuccessStatusCode ? Result.Success : Result.Failure;
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException(ex, cancellationToken);
            }

            return result;
        }

        /// <summary>
        /// Rewrites Accept-Language and Accept on the given request from
        /// Localizer.Instance.CachedCulture, then adds the device headers. For the culture "fr-CA",
        /// Accept-Language becomes "fr-CA, fr;q=0.9". A culture named "fr" has only two characters,
        /// so only "fr" is added.
        /// </summary>
        private void OnCreatingApiRequest(HttpRequestMessage request)
        {
            var culture = Localizer.Instance.CachedCulture;
            var languageId = culture.TwoLetterISOLanguageName;

            request.Headers.AcceptLanguage.Clear();
            request.Headers.AcceptLanguage.Add(new System.Net.Http.Headers.StringWithQualityHeaderValue(culture.Name));
            if (culture.Name.Length > 2)
            {
                request.Headers.AcceptLanguage.Add(new System.Net.Http.Headers.StringWithQualityHeaderValue(languageId, 0.9));
            }

            request.Headers.Accept.Clear();
            // Accept is cleared before JSON is added, so the request ends up with application/json
            // as its only Accept value.
            request.Headers.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue(JSON_CONTENT_TYPE));
            request.Headers.Add(AppId, _device.AppId);
            request.Headers.Add(DeviceId, _device.DeviceId);
            request.Headers.Add(AppVersion, _device.AppVersionNumber);
            request.Headers.Add(OsVersion, _device.OsVersion);

            // Both token callbacks are invoked on each call. The audit header is attached only
            // alongside a non-empty user token, so a request without a user token carries neither
            // header.
            var userToken = _getUserToken();
            var auditToken = _getAuditUserToken();
            if (!string.IsNullOrEmpty(userToken))
            {
                request.Headers.Add(UserId, userToken);
                request.Headers.Add(AuditId, auditToken);
            }
        }

        /// <summary>
        /// Builds an HttpRequestException with a fixed message and stores the status code, plus the
        /// raw body when it is non-empty, in Data so the background report shows what the server
        /// sent. It only creates the exception. Callers throw it inside their own try so that
        /// HandleException reports it.
        /// </summary>
        private static Exception CreateExceptionWithResponseData(HttpResponseMessage response, string responseContent = null)
        {
            var exception = new HttpRequestException("HTTP request was not successful.");

            if (response != null)
            {
                exception.Data.Add("response status code", response.StatusCode);
            }

            if (!string.IsNullOrEmpty(responseContent))
            {
                exception.Data.Add("response content", responseContent);
            }

            return exception;
        }

        /// <summary>
        /// Reports any exception that is not an expected cancellation, tagged "HandledException"
        /// and "Network". CallerMemberName fills in the method that caught the exception, so each
        /// report names the API method. Nothing is rethrown, and callers continue to their fallback
        /// return value.
        /// </summary>
        private static void HandleException(Exception ex, CancellationToken cancellationToken, [CallerMemberName] string callerMemberName = "")
        {
            if (!WasExceptionCausedByExpectedCancellation(ex, cancellationToken))
            {
                var tags = new List<string> { "HandledException", "Network" };
                ExceptionHandler.Instance.SendInBackground(ex, tags, null, callerMemberName);
            }
        }

        /// <summary>
        /// Two cases count as expected. One is an ExpectedCancellationException. The other is an
        /// OperationCanceledException, TaskCanceledException included, thrown while the caller's
        /// token is cancelled. A cancellation while the token is not cancelled, such as an
        /// HttpClient timeout, is still reported.
        /// </summary>
        private static bool WasExceptionCausedByExpectedCancellation(Exception ex, CancellationToken cancellationToken)
        {
            if (ex is ExpectedCancellationException)
            {
                return true;
            }

            if (cancellationToken.IsCancellationRequested && ex is OperationCanceledException)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Dispose pattern without a finalizer; calls after the first do nothing. Only the API
        /// client created in the constructor is disposed, because the default client is shared. The
        /// static Instance still refers to this object after disposal.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    _apiHttpClient?.Dispose();
                }

                _disposedValue = true;
            }
        }

        /// <summary>
        /// Set the first time Dispose runs, so the API client is disposed at most once.
        /// </summary>
        private bool _disposedValue = false;

        public void Dispose()
        {
            Dispose(true);
        }
    }
}
