/*
 * Login reply with a user id, a resource list and a message; a non-empty user id is what marks the
 * login as authenticated.
 */
using System;
using Dash.Data.Models.Dto;
using Newtonsoft.Json;

namespace Dash.Data.Models
{
    public sealed class LoginResponse
    {
        [JsonProperty("userId")]
        public string UserId { get; set; }

        [JsonProperty("resources")]
        public ContentModel[] Resources { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonIgnore]
        public bool Authenticated => !String.IsNullOrEmpty(UserId);

        /// <summary>
        /// Returns a new empty instance on each access; its null UserId makes Authenticated false.
        /// </summary>
        public static LoginResponse Invalid => new LoginResponse();
    }
}
