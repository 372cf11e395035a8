/*
 * Sealed GoogleApiException subtype thrown by GoogleDirectionsResponse when a directions reply
 * carries a failing status.
 */
using System;

namespace Dash.Data.Models.GoogleMaps
{
    [Serializable]
    public sealed class GoogleDirectionsException : GoogleApiException
    {
        public GoogleDirectionsException(string message, string statusCode, string responseErrorMessage)
            : base(message, statusCode, responseErrorMessage)
        {
        }
    }
}
