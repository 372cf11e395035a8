/*
 * JSON body with an email set by the constructor and a message field, both mapped to lowercase
 * JSON names.
 */
using Newtonsoft.Json;

namespace Dash.Data.Models
{
    public class ForgotPasswordModel
    {
        public ForgotPasswordModel(string email)
        {
            Email = email;
        }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }
    }
}
