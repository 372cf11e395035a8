// Stand-in for the Dash backend: login, client summary, masquerade, forgotten password, registration, data terms and audit.
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace DashServer
{
    public static class AccountRoutes
    {
        private static readonly Regex EmailShape = new Regex(@"^[^@\s;]+@[^@\s;]+\.[^@\s;]+$", RegexOptions.Compiled);

        public static bool IsEmail(string value) => !string.IsNullOrWhiteSpace(value) && EmailShape.IsMatch(value.Trim());

        public static void Map(Routes r)
        {
            r.Open("POST", "/api/login", Login);
            r.Open("GET", "/api/client", ClientSummary);
            r.Open("GET", "/api/login/masquerade", Masquerade);
            r.Open("POST", "/api/login/forgotpassword", ForgotPassword);
            r.Open("POST", "/api/login/register", Register);
            r.Open("POST", "/api/data/terms", DataTerms);
            r.Open("POST", "/api/data/audit", DataAudit);
        }

        private static Reply Login(ApiCall call)
        {
            string userName = call.BodyString("userName");
            string password = call.BodyString("password");
            if (string.IsNullOrWhiteSpace(userName) || string.IsNullOrEmpty(password))
            {
                return Reply.Message(400, "Enter your user name and password.");
            }

            var user = call.Store.FindByLogin(userName);
            if (user == null || user.Password != password)
            {
                return Reply.Message(401, "The user name or password is incorrect.");
            }

            return Reply.Ok(new JObject
            {
                ["userId"] = user.UserId,
                ["resources"] = Resources(user.Client, call.Query("scale")),
                ["message"] = string.Empty
            });
        }

        private static JArray Resources(ClientAccount client, string scale)
        {
            var resources = (JArray)client.Resources.DeepClone();
            string s = (scale ?? string.Empty).TrimStart('@');
            foreach (var value in resources.Descendants().OfType<JValue>().Where(v => v.Type == JTokenType.String))
            {
                value.Value = ((string)value.Value).Replace("{scale}", s);
            }

            return resources;
        }

        public static JObject ClientJson(ClientAccount client, string scale) => new JObject
        {
            ["rollup"] = client.Rollup,
            ["name"] = client.Name,
            ["resources"] = Resources(client, scale),
            ["enableAgentChat"] = client.EnableAgentChat,
            ["enableRegistration"] = client.EnableRegistration,
            ["defaultCountryCode"] = client.DefaultCountryCode,
            ["countries"] = client.Countries.DeepClone()
        };

        private static Reply ClientSummary(ApiCall call)
        {
            string domain = call.Query("email");
            if (domain != null)
            {
                var byDomain = call.Store.FindClientByDomain(domain);
                return byDomain == null
                    ? Reply.Message(404, $"No company account uses the e-mail domain {domain}.")
                    : Reply.Ok(ClientJson(byDomain, call.Query("scale")));
            }

            if (call.User == null)
            {
                return Reply.Message(401, "Sign in first: the request has no known x-user-id.");
            }

            return Reply.Ok(ClientJson(call.User.Client, call.Query("scale")));
        }

        private static Reply Masquerade(ApiCall call)
        {
            string target = call.Query("user") ?? call.Query("email") ?? call.Query("userId");
            if (call.Actor == null)
            {
                return Reply.Message(401, "Sign in as a support user before you masquerade.");
            }

            if (!call.Actor.CanMasquerade)
            {
                return Reply.Message(403, $"{call.Actor.Email} may not masquerade as other users.");
            }

            if (string.IsNullOrWhiteSpace(target))
            {
                return Reply.Message(400, "Say whom to masquerade as: masquerade?user=<e-mail or user id>.");
            }

            var user = call.Store.FindByEmail(target) ?? call.Store.FindByToken(target);
            if (user == null)
            {
                return Reply.Message(404, $"No user {target}.");
            }

            return Reply.Ok(new JObject { ["token"] = user.UserId });
        }

        private static Reply ForgotPassword(ApiCall call)
        {
            string email = call.BodyString("email")?.Trim();
            if (!IsEmail(email))
            {
                return Reply.Message(400, "Enter the e-mail address of your account.");
            }

            var user = call.Store.FindByEmail(email);
            if (user == null)
            {
                return Reply.Message(404, $"No account uses the e-mail address {email}.");
            }

            call.Store.PasswordResets.Add(user.Email);
            return Reply.Message(200, $"We sent instructions to reset your password to {user.Email}.");
        }

        private static Reply Register(ApiCall call)
        {
            var body = call.BodyObject ?? new JObject();
            string email = ((string)body["email"])?.Trim();
            string userName = ((string)body["userName"])?.Trim();
            string password = (string)body["password"];
            string firstName = ((string)body["firstName"])?.Trim();
            string lastName = ((string)body["lastName"])?.Trim();
            string workCountry = (string)body["workCountry"];

            if (!IsEmail(email))
            {
                return Reply.Message(400, "Enter a valid e-mail address.");
            }

            if (string.IsNullOrEmpty(password) || password.Length < 6)
            {
                return Reply.Message(400, "Choose a password of at least 6 characters.");
            }

            if (string.IsNullOrEmpty(firstName) || string.IsNullOrEmpty(lastName))
            {
                return Reply.Message(400, "Enter your first and last name.");
            }

            var client = call.Store.FindClientByDomain(DataStore.DomainOf(email));
            if (client == null)
            {
                return Reply.Message(400, $"No company account uses the e-mail domain {DataStore.DomainOf(email)}.");
            }

            if (!client.EnableRegistration)
            {
                return Reply.Message(403, $"{client.Name} does not allow registration in the app. Ask your travel manager for an account.");
            }

            if (client.Countries.Count > 0 &&
                !client.Countries.Any(c => string.Equals((string)c["code"], workCountry, StringComparison.OrdinalIgnoreCase)))
            {
                return Reply.Message(400, "Choose your country of employment.");
            }

            if (call.Store.FindByEmail(email) != null || call.Store.FindByLogin(userName) != null)
            {
                return Reply.Message(409, $"An account for {email} already exists. Sign in or reset your password.");
            }

            call.Store.Users.Add(new UserAccount
            {
                UserId = "u-" + Guid.NewGuid().ToString("N").Substring(0, 16),
                Uid = Guid.NewGuid().ToString(),
                UserName = string.IsNullOrEmpty(userName) ? email : userName,
                Password = password,
                Email = email,
                FirstName = firstName,
                LastName = lastName,
                WorkCountry = workCountry,
                RecordLocator = (string)body["tripId"],
                Client = client
            });

            return Reply.Message(201, $"Welcome, {firstName}. Your account has been created: sign in with {email}.");
        }

        private static int? EventId(ApiCall call)
        {
            var token = call.BodyObject?["EventId"] ?? call.BodyObject?["eventId"];
            return token != null && token.Type == JTokenType.Integer ? (int?)token : null;
        }

        private static Reply DataTerms(ApiCall call)
        {
            int? eventId = EventId(call);
            if (eventId == null)
            {
                return Reply.Message(400, "EventId must be a number.");
            }

            return Reply.Ok(new JObject { ["uri"] = $"{call.BaseUrl}data/terms?event={eventId}" });
        }

        private static Reply DataAudit(ApiCall call)
        {
            int? eventId = EventId(call);
            if (eventId == null)
            {
                return Reply.Message(400, "EventId must be a number.");
            }

            var body = call.BodyObject;
            call.Store.Audits.Add(new AuditEntry
            {
                EventId = eventId.Value,
                UserId = call.User?.UserId,
                FirstName = (string)body["FirstName"],
                LastName = (string)body["LastName"],
                Email = (string)body["Email"],
                PnrLocator = (string)body["PnrLocator"],
                At = call.Now
            });

            return Reply.Ok(new JObject { ["accepted"] = true, ["message"] = string.Empty });
        }
    }
}
