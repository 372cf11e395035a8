/*
 * Holds identifier keys for the app's tools, plus display names for a few of them.
 */
namespace Dash.Util.Values
{
    public static class Tools
    {
        /// <summary>
        /// Keys mix styles: "Currency_Converter" uses underscores while "FuelLocation" is
        /// PascalCase, so compare against these constants instead of reformatting a name. Some keys
        /// differ from their members: CultureNotes is "Foreign_Country_Notes" and AirportMaps is
        /// "Airport_Guides".
        /// </summary>
        public static class Keys
        {
            public const string CurrencyConverter = "Currency_Converter";
            public const string BookATrip = "Book_A_Trip";
            public const string CultureNotes = "Foreign_Country_Notes";
            public const string LanguagePhrases = "Language_Phrases";
            public const string LocalInfo = "Local_Info";
            public const string Maps = "Maps";
            public const string Uber = "Uber";
            public const string Lyft = "Lyft";
            public const string ChromeRiver = "ChromeRiver";
            public const string Wunderground = "Wunderground";
            public const string Twitter = "Twitter";
            public const string AirportMaps = "Airport_Guides";
            public const string Traffic = "Traffic";
            public const string HiltonHonors = "HiltonHonors";
            public const string FuelLocation = "FuelLocation";
            public const string Dinova = "Dinova";
            public const string CompanyLocations = "Company_Locations";
            public const string FlightAware = "FlightAware";
            public const string ParkWhiz = "ParkWhiz";
            public const string TripPrep = "TripPrep";
        }

        /// <summary>
        /// Display names for only a few tools, so most tools have no entry here. TripPrep has a
        /// longer title than its key, so a display name cannot be built from Keys, and WorldMate
        /// has no matching key at all.
        /// </summary>
        public static class Names
        {
            public const string HiltonHonors = "Hilton Honors";
            public const string WeatherUnderground = "Weather Underground";
            public const string AirportMaps = "Airport Maps";
            public const string WorldMate = "WorldMate";
            public const string TripPrep = "COVID-19 Journey Prep";
        }
    }
}
