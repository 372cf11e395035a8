/*
 * Deserialized Google Place Details reply holding a single place, a status and an optional error
 * message. EnsureSuccessStatusCode returns for OK, ZERO_RESULTS and NOT_FOUND and throws a
 * GooglePlacesException with the status and error text for any other value.
 */
namespace Dash.Data.Models.GoogleMaps
{
    // https://developers.google.com/places/web-service/details#PlaceDetailsStatusCodes
    public class GooglePlaceDetailsResponse
    {
        /// <summary>
        /// Private constant list used only by the switch below.
        /// </summary>
        private static class StatusCodes
        {
            public const string OK = "OK";
            public const string ZeroResults = "ZERO_RESULTS";
            public const string OverQueryLimit = "OVER_QUERY_LIMIT";
            public const string RequestDenied = "REQUEST_DENIED";
            public const string InvalidRequest = "INVALID_REQUEST";
            public const string NotFound = "NOT_FOUND";
            public const string UnknownError = "UNKNOWN_ERROR";
        }

        /// <summary>
        /// A single place rather than an array; after a ZERO_RESULTS or NOT_FOUND status passes the
        /// check, it may be null.
        /// </summary>
        public GooglePlace result { get; set; }
        public string status { get; set; }
        public string error_message { get; set; }

        public void EnsureSuccessStatusCode()
        {
            switch (status)
            {
                case StatusCodes.OK:
                case StatusCodes.ZeroResults:
                case StatusCodes.NotFound:
                    return;

                case StatusCodes.InvalidRequest:
                    throw new GooglePlacesException("Invalid request.", status, error_message);

                case StatusCodes.OverQueryLimit:
                    throw new GooglePlacesException("Over Query Limit.", status, error_message);

                case StatusCodes.RequestDenied:
                    throw new GooglePlacesException("Request Denied.", status, error_message);

                case StatusCodes.UnknownError:
                    throw new GooglePlacesException("An unknown error occurred.", status, error_message);

                // Null or unlisted statuses throw with the same generic message as UNKNOWN_ERROR.
                default:
                    throw new GooglePlacesException("An unknown error occurred.", status, error_message);
            }
        }
    }
}
