/*
 * Holds a user profile read from JSON and stored through SQLite, with shared trips, booking tools,
 * alerts and phone numbers as child rows that each point back through UserDataId.
 * CascadeOperation.All on each array lets the extensions library save, load and delete these
 * children together with the user.
 */
using Newtonsoft.Json;
using SQLiteNetExtensions.Attributes;
using System.Linq;
using Dash.Util;
using Dash.Util.Interfaces;

namespace Dash.Data.Models.Dto
{
    public class User : BaseDto, IUserInfo
    {
        [JsonProperty("uid")]
        public string Uid { get; set; }

        [JsonProperty("userId")]
        public string UserId { get; set; }

        [JsonProperty("firstName")]
        public string FirstName { get; set; }

        [JsonProperty("lastName")]
        public string LastName { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("rollup")]
        public string Rollup { get; set; }

        [JsonProperty("enableAlternateFlights")]
        public bool EnableAlternateFlights { get; set; }

        [JsonProperty("privacyPolicyURL")]
        public string PrivacyPolicyUrl { get; set; }

        [JsonProperty("noTripMessage")]
        public string NoTripMessage { get; set; }

        [JsonProperty("hasTrips")]
        public bool HasTrips { get; set; }

        [JsonProperty("hasPreviousTrips")]
        public bool HasPreviousTrips { get; set; }

        [JsonProperty("supportNumber")]
        public string SupportNumber { get; set; }

        [JsonProperty("supportHours")]
        public string SupportHours { get; set; }

       [JsonProperty("latestVersion")]
        public string LatestVersion { get; set; }

        [JsonProperty("enableTripPrep")]
		public bool EnableTripPrep { get; set; }

        /// <summary>
        /// Each SharedTrip links back through its UserDataId foreign key, and the other three
        /// arrays follow the same pattern.
        /// </summary>
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        [JsonProperty("sharedTrips")]
        public SharedTrip[] SharedTrips { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        [JsonProperty("bookingTools")]
        public OnlineBookingTool[] BookingTools { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        [JsonProperty("alerts")]
        public Alert[] Alerts { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        [JsonProperty("phoneNumbers")]
        public PhoneNumber[] PhoneNumbers { get; set; }
	}
}
