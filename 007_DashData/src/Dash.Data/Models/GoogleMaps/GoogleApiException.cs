/*
 * Exception for a failed Google API response that keeps the service's status code and error text
 * alongside the exception message. The Directions and Places exceptions derive from it.
 */
using System;
using System.Runtime.Serialization;

namespace Dash.Data.Models.GoogleMaps
{
    [Serializable]
    public class GoogleApiException : Exception
    {
        public string ResponseErrorMessage { get; }
        public string StatusCode { get; }

        public GoogleApiException(string message, string statusCode, string responseErrorMessage)
            : base(message)
        {
            // A missing error text is stored as an empty string, while the status code is kept as
            // given, even when null.
            ResponseErrorMessage = responseErrorMessage ?? string.Empty;
            StatusCode = statusCode;
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Adds both extra properties to the serialized data under their property names, after
            // the base exception fields.
            base.GetObjectData(info, context);
            info.AddValue(nameof(ResponseErrorMessage), ResponseErrorMessage);
            info.AddValue(nameof(StatusCode), StatusCode);
        }
    }
}
