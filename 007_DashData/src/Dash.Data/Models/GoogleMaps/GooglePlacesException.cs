/*
 * Sealed GoogleApiException subtype thrown by GooglePlaceDetailsResponse when a place details
 * reply carries a failing status.
 */
using System;

namespace Dash.Data.Models.GoogleMaps
{
    [Serializable]
    public sealed class GooglePlacesException : GoogleApiException
    {
        public GooglePlacesException(string message, string statusCode, string responseErrorMessage)
            : base(message, statusCode, responseErrorMessage)
        {
        }
    }
}
