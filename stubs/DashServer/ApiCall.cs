// Stand-in for the Dash backend: one API request, with its caller (found by x-user-id) and its JSON body.
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DashServer
{
    public sealed class ApiCall
    {
        public const string UserHeader = "x-user-id";
        public const string AuditHeader = "x-audit-id";

        public HttpContext Http { get; private set; }
        public DataStore Store { get; private set; }

        /// <summary>The user the request acts for (x-user-id), or null.</summary>
        public UserAccount User { get; private set; }

        /// <summary>The real actor (x-audit-id, falling back to x-user-id), or null.</summary>
        public UserAccount Actor { get; private set; }

        public JToken Body { get; private set; }
        public bool BodyIsInvalid { get; private set; }
        public DateTimeOffset Now => DateTimeOffset.Now;

        public string BaseUrl => $"{Http.Request.Scheme}://{Http.Request.Host}{Http.Request.PathBase}/";

        public static async Task<ApiCall> CreateAsync(HttpContext http, DataStore store)
        {
            var call = new ApiCall { Http = http, Store = store };
            string text;
            using (var reader = new StreamReader(http.Request.Body))
            {
                text = await reader.ReadToEndAsync();
            }

            if (!string.IsNullOrWhiteSpace(text))
            {
                try
                {
                    call.Body = DataStore.ParseJson(text);
                }
                catch (JsonException)
                {
                    call.BodyIsInvalid = true;
                }
            }

            lock (store.Sync)
            {
                call.User = store.FindByToken(http.Request.Headers[UserHeader]);
                call.Actor = store.FindByToken(http.Request.Headers[AuditHeader]) ?? call.User;
            }

            return call;
        }

        public string Query(string name)
        {
            var value = Http.Request.Query[name];
            return value.Count == 0 ? null : value.ToString();
        }

        public string Route(string name) => Http.Request.RouteValues[name]?.ToString() ?? string.Empty;

        public JObject BodyObject => Body as JObject;

        public string BodyString(string name) => Body is JObject o ? (string)o[name] : null;
    }
}
