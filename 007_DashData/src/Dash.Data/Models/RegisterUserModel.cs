/*
 * Registration JSON body with credentials, email, first and last name, trip id, work country and a
 * message field, each mapped to a camelCase JSON name.
 */
using Newtonsoft.Json;

namespace Dash.Data.Models
{
    public class RegisterUserModel
    {
        [JsonProperty("userName")]
        public string Username { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("firstName")]
        public string FirstName { get; set; }

        [JsonProperty("lastName")]
        public string LastName { get; set; }

        [JsonProperty("tripId")]
        public string TripId { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("workCountry")]
        public string WorkCountry { get; set; }
    }
}
