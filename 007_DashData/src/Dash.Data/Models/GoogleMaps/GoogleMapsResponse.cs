/*
 * Deserialized Google Places search reply: the matching places, a status, a token for requesting
 * the next page and an optional error message. EnsureSuccessStatusCode lets only OK and
 * ZERO_RESULTS through and throws a plain GoogleApiException for every other status. The static
 * using lets the switch name the nested constants directly.
 */
using static Dash.Data.Models.GoogleMaps.GoogleMapsResponse.StatusCodes;

namespace Dash.Data.Models.GoogleMaps
{
    // https://developers.google.com/places/web-service/search#PlaceSearchStatusCodes
    public class GoogleMapsResponse
    {
        /// <summary>
        /// Public, unlike the status lists in the directions and details replies, because the
        /// file-level static using must be able to reach it.
        /// </summary>
        public static class StatusCodes
        {
            public const string OK = "OK";
            public const string ZeroResults = "ZERO_RESULTS";
            public const string OverQueryLimit = "OVER_QUERY_LIMIT";
            public const string RequestDenied = "REQUEST_DENIED";
            public const string InvalidRequest = "INVALID_REQUEST";
        }

        public GooglePlace[] results { get; set; }
        public string status { get; set; }
        public string next_page_token { get; set; }
        public string error_message { get; internal set; }

        public void EnsureSuccessStatusCode()
        {
            switch (status)
            {
                case OK:
                case ZeroResults:
                    return;

                case InvalidRequest:
                    throw new GoogleApiException("Invalid request.", status, error_message);

                case OverQueryLimit:
                    throw new GoogleApiException("Over Query Limit.", status, error_message);

                case RequestDenied:
                    throw new GoogleApiException("Request Denied.", status, error_message);

                // Any other status, null included, throws. NOT_FOUND is not accepted here, unlike
                // in the directions and details replies.
                default:
                    throw new GoogleApiException("An unknown error occurred.", status, error_message);
            }
        }
    }
}
