/*
 * Holds fixed strings that are not localized and URL format templates, plus values drawn from
 * LocalizedStrings through the static import. LocationServicesUnavailable is built once, when the
 * type is initialized. GetFeatureDescription maps server feature codes, including alternate
 * spellings, onto display strings.
 */
using static Dash.Common.Localization.Resources.LocalizedStrings;

namespace Dash.Util.Values
{
    /// <summary>
    /// A class of string literals that are not meant to be localized.
    /// </summary>
    public static class Strings
    {
        /// <summary>
        /// Compared against by IsNullWhiteSpaceOrNotAvailable, together with the localized NA.
        /// </summary>
        public const string NA = "N/A";

        /// <summary>
        /// Formatted once with the localized strings in effect at type initialization; a later
        /// culture change does not update it.
        /// </summary>
        public static readonly string LocationServicesUnavailable = string.Format(UnavailableFormat, LocationServices);

        public const string Accept = "Accept";
        public const string Decline = "Decline";

        /// <summary>
        /// Template for string.Format: {0} fills the origin and {1} the destination query value.
        /// </summary>
        public const string MapGoogleDirections = "https://www.google.com/maps/dir/?api=1&origin={0}&destination={1}";
        /// <summary>
        /// {0} and {1} fill the ll pair and {2} the query text.
        /// </summary>
        public const string MapAppleQuery = "http://maps.apple.com/?ll={0},{1}&q={2}";
        public const string MapAppleDirections = "http://maps.apple.com/?saddr={0}&daddr={1}&dirflg=d";
        /// <summary>
        /// Six placeholders, filled in order by string.Format.
        /// </summary>
        public const string FlightAwareUrlFormat = "https://flightaware.com/live/flight/{0}{1}/history/{2}/{3}/{4}/{5}";

        /// <summary>
        /// Returns the feature description string for the passed in value string.
        /// Some casing issues exist on the server.
        /// </summary>
        /// <returns>The feature description.</returns>
        /// <param name="value">Value.</param>
        public static string GetFeatureDescription(string value)
        {
            // Matching is case-sensitive, so "checkin" and "CheckIn" both give CheckIn but
            // "Checkin" falls to View; a null value also gives View.
            switch (value)
            {
                case "masquerade":
                    // Returns the fixed constant below, not a localized resource.
                    return Masquerade.Key;
                case "RentalReturn":
                case "findfuel":
                    return FindFuel;
                case "checkin":
                case "CheckIn":
                    return CheckIn;
                default:
                    return View;
            }
        }

        #region Flight Status View Models
        public static class Masquerade
        {
            public const string FailureTitle = "Masquerade Failed";
            public const string DefaultFailureMessage = "Unable to masquerade as user. Please try again.";
            public const string MasqueradingAs = "Masquerading as: ";
            public const string StopMasquerading = "Stop Masquerading";
            public const string Key = "Masquerade";
        }
        #endregion

        #region Passenger Form Strings

        public static class Phones
        {
            public const string Primary = "Primary";
            public const string AfterHours = "After Hours";
        }

        #endregion

        public static class TripSharing {
            /// <summary>
            /// Fixed key strings for trip-sharing states, kept out of localization.
            /// </summary>
            public const string RejectedViewingMySharedTripsKey = "RejectedViewingMySharedTrips";
            public const string PendingViewingMySharedTripsKey = "PendingViewingMySharedTrips";
            public const string SharedTripsWithMeKey = "SharedTripsWithMe";
            public const string ViewingMySharedTripsKey = "ViewingMySharedTrips";
            public const string RequestingSharedTripsWithMeKey = "RequestingSharedTripsWithMe";
        }
    }
}
