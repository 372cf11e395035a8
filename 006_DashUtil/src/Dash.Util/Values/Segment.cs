/*
 * String keys for segments: footer field keys written in camelCase and segment type names written
 * in lower snake_case.
 */
namespace Dash.Util.Values
{
    public static class Segment
    {
        public static class FooterKeys
        {
            public const string Amenities = "amenities";
            public const string ConfirmationNumber = "confNum";
            public const string LoyaltyNumber = "loyaltyNum";
            public const string Duration = "duration";
            public const string ConnectingGate = "connectingGate";
            public const string ConnectingFlight = "connectingFlight";
        }

        /// <summary>
        /// CarRental is "car_rental", but LimoRental is just "limo", so type strings cannot be
        /// derived from member names.
        /// </summary>
        public static class Type
        {
            public const string Rail = "rail";
            public const string Hotel = "hotel";
            public const string Flight = "flight";
            public const string CarRental = "car_rental";
            public const string LimoRental = "limo";
        }
    }
}
