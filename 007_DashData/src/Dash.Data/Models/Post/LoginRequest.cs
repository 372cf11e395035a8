/*
 * Immutable login body; Newtonsoft writes the get-only username and password under userName and
 * password.
 */
using Newtonsoft.Json;

namespace Dash.Data.Models.Post
{
    public sealed class LoginRequest
    {
        public LoginRequest(string username, string password)
        {
            Username = username;
            Password = password;
        }

        [JsonProperty("userName")]
        public string Username { get; }

        [JsonProperty("password")]
        public string Password { get; }
    }
}
