/*
 * Deserialized Google Directions reply: the routes found, a status string and an optional error
 * message, with property names matching the JSON fields. Callers invoke EnsureSuccessStatusCode
 * after deserializing. It returns for statuses that still mean a usable reply and throws a
 * GoogleDirectionsException carrying the status and error message for every other status.
 */
namespace Dash.Data.Models.GoogleMaps
{
    // https://developers.google.com/maps/documentation/directions/intro#StatusCodes
    public class GoogleDirectionsResponse
    {
        /// <summary>
        /// Status strings the service can return; they are private, so they serve only the switch
        /// below.
        /// </summary>
        private static class StatusCodes
        {
            public const string OK = "OK";
            public const string ZeroResults = "ZERO_RESULTS";
            public const string OverQueryLimit = "OVER_QUERY_LIMIT";
            public const string RequestDenied = "REQUEST_DENIED";
            public const string InvalidRequest = "INVALID_REQUEST";
            public const string NotFound = "NOT_FOUND";
            public const string MaxWaypointsExceeded = "MAX_WAYPOINTS_EXCEEDED";
            public const string MaxRouteLengthExceeded = "MAX_ROUTE_LENGTH_EXCEEDED";
            public const string UnknownError = "UNKNOWN_ERROR";
        }

        public GoogleRoute[] routes { get; set; }
        public string status { get; set; }
        public string error_message { get; set; }

        public void EnsureSuccessStatusCode()
        {
            switch (status)
            {
                // ZERO_RESULTS and NOT_FOUND count as success, so callers must expect routes to be
                // empty or absent after this check passes.
                case StatusCodes.OK:
                case StatusCodes.ZeroResults:
                case StatusCodes.NotFound:
                    return;

                case StatusCodes.InvalidRequest:
                    throw new GoogleDirectionsException("Invalid request.", status, error_message);

                case StatusCodes.OverQueryLimit:
                    throw new GoogleDirectionsException("Over Query Limit.", status, error_message);

                case StatusCodes.RequestDenied:
                    throw new GoogleDirectionsException("Request Denied.", status, error_message);

                case StatusCodes.MaxWaypointsExceeded:
                    throw new GoogleDirectionsException("Max number of waypoints exceeded.", status, error_message);

                case StatusCodes.MaxRouteLengthExceeded:
                    throw new GoogleDirectionsException("Max route length exceeded.", status, error_message);

                case StatusCodes.UnknownError:
                    throw new GoogleDirectionsException("An unknown error occurred.", status, error_message);


                // A null status, or any value not listed above, lands here and throws with the
                // generic message.
                default:
                    throw new GoogleDirectionsException("An unknown error occurred.", status, error_message);
            }
        }
    }
}
