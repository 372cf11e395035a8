/*
 * Fixed strings for notification severity levels and notification types, compared as exact values.
 */
namespace Dash.Util.Values
{
    public static class Notification
    {
        public static class Severity
        {
            public const string Critical = "critical";
            public const string Warning = "warning";
            public const string Info = "info";
        }

        /// <summary>
        /// The type values mix naming styles. DepartureGateChange has the short value "DepGate",
        /// not its member name.
        /// </summary>
        public static class Type
        {
            public const string RentalReturn = "RentalReturn";
            public const string CheckIn = "CheckIn";
            public const string STripInvite = "STripInvite";
            public const string CancelDelay = "CancelDelay";
            public const string DepartureGateChange = "DepGate";
        }
    }
}
