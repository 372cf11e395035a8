/*
 * Holds the custom URI scheme for app links, two key strings for a link's path and query, and the
 * path segment names and query-parameter names a link can carry.
 */
namespace Dash.Util.Values
{
    public static class AppLink
    {
        public const string DashMobileDataScheme = "alretia-dash";
        public const string DataSchemeUrlPathKey = "data-scheme-url-path";
        public const string DataSchemeUrlQueryKey = "data-scheme-url-query";

        public static class Path
        {
            public const string Masquerade = "masquerade";
            public const string FindFuel = "findfuel";
            public const string CheckIn = "checkin";
        }

        public static class QueryStringKeys
        {
            public const string TripId = "tripId";
            public const string Segment = "segment";
        }
    }
}
