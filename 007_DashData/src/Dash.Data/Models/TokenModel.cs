/*
 * Wraps a token string serialized as token; its only constructor requires the value.
 */
using Newtonsoft.Json;

namespace Dash.Data.Models
{
    public class TokenModel
    {
        [JsonProperty("token")]
        public string Token { get; set; }

        public TokenModel(string token)
        {
            Token = token;
        }
    }
}
