/*
 * Holds a reduced user profile with name fields, flags, and summary alerts and phone numbers; it
 * is the base of both ArrangedUserSummary and SharedUserSummary. Its children point back through
 * UserSummaryDataId, and cascading saves and loads them with the summary.
 */
using Newtonsoft.Json;
using SQLiteNetExtensions.Attributes;
using System.Linq;

namespace Dash.Data.Models.Dto
{
    public class UserSummary : BaseDto
    {
        [JsonProperty("userId")]
        public string UserId { get; set; }

        [JsonProperty("firstName")]
        public string FirstName { get; set; }
        
        [JsonProperty("lastName")]
        public string LastName { get; set; }
        
        [JsonProperty("email")]
        public string Email { get; set; }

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

        /// <summary>
        /// Holds AlertSummary and PhoneNumberSummary rows rather than the full Alert and
        /// PhoneNumber types, so no active-time logic applies to these numbers.
        /// </summary>
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        [JsonProperty("alerts")]
        public AlertSummary[] Alerts { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        [JsonProperty("phoneNumbers")]
        public PhoneNumberSummary[] PhoneNumbers { get; set; }
	}
}
