// Stand-in for the Dash backend: the in-memory store, loaded from the data file (see README.md for its shape).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DashServer
{
    public enum ShareState { Pending, Accepted, Rejected }

    public sealed class ClientAccount
    {
        public string Rollup;
        public string Name;
        public string[] Domains;
        public bool EnableAgentChat;
        public bool EnableRegistration;
        public string DefaultCountryCode;
        public string PrivacyPolicyUrl;
        public JArray Countries;
        public JArray Resources;
        public JArray NotificationTypes;
        public JObject Tools;
        public JObject OfficeLocations;
        public JObject PreferredHotels;
        public JObject News;
        public JObject Vendors;
        public JObject UserDefaults;
    }

    public sealed class UserAccount
    {
        public string UserId;
        public string Uid;
        public string UserName;
        public string Password;
        public string Email;
        public string FirstName;
        public string LastName;
        public string WorkCountry;
        public string RecordLocator;
        public string PushToken;
        public bool CanMasquerade;
        public ClientAccount Client;
        public JObject Profile = new JObject();
        public List<UserAccount> Arranges = new List<UserAccount>();
        public List<JObject> Alerts = new List<JObject>();
        public List<JObject> Trips = new List<JObject>();
        public JObject Memberships;
        public Dictionary<string, bool> PushSettings = new Dictionary<string, bool>();
        public Dictionary<string, bool> EmailSettings = new Dictionary<string, bool>();
        public List<CalendarSubscription> CalendarSubscriptions = new List<CalendarSubscription>();
        public List<JObject> Invoices = new List<JObject>();
        public List<string> Feedback = new List<string>();
        public HashSet<string> CancellationRequests = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public string FullName => $"{FirstName} {LastName}".Trim();
    }

    public sealed class Share
    {
        public string SharedId;
        public UserAccount Owner;
        public UserAccount Viewer;
        public string TripId;
        public bool ShareAlerts;
        public ShareState State;
    }

    public sealed class CalendarSubscription
    {
        public Guid Uid;
        public string Email;
        public DateTimeOffset Created;
    }

    public sealed class AuditEntry
    {
        public int EventId;
        public string UserId;
        public string FirstName;
        public string LastName;
        public string Email;
        public string PnrLocator;
        public DateTimeOffset At;
    }

    /// <summary>Everything the server knows. Callers hold <see cref="Sync"/> while they read or change it.</summary>
    public sealed class DataStore
    {
        public readonly object Sync = new object();
        public readonly DateTimeOffset Started;

        public List<ClientAccount> Clients = new List<ClientAccount>();
        public List<UserAccount> Users = new List<UserAccount>();
        public List<Share> Shares = new List<Share>();
        public List<AuditEntry> Audits = new List<AuditEntry>();
        public List<string> PasswordResets = new List<string>();
        public Dictionary<string, JObject> Airports = new Dictionary<string, JObject>(StringComparer.OrdinalIgnoreCase);
        public List<JObject> FlightSchedules = new List<JObject>();
        public Dictionary<string, JArray> Weather = new Dictionary<string, JArray>(StringComparer.OrdinalIgnoreCase);
        public List<JObject> Places = new List<JObject>();
        public string GoogleApiKey = string.Empty;
        public Dictionary<string, string> ApiSecrets = new Dictionary<string, string>();

        private DataStore(DateTimeOffset started)
        {
            Started = started;
        }

        public static JToken ParseJson(string text)
        {
            using (var reader = new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Double })
            {
                return JToken.ReadFrom(reader);
            }
        }

        public static DataStore Load(string path, DateTimeOffset now)
        {
            if (!File.Exists(path))
            {
                throw new FileNotFoundException($"Data file not found: {path}", path);
            }

            var root = ParseJson(File.ReadAllText(path)) as JObject
                       ?? throw new InvalidDataException("The data file must hold a JSON object.");
            RelativeDates.ResolveAll(root, now);

            var store = new DataStore(now);
            store.GoogleApiKey = (string)root["googleApiKey"] ?? string.Empty;
            store.ApiSecrets = root["apiSecrets"]?.ToObject<Dictionary<string, string>>() ?? store.ApiSecrets;

            foreach (JObject c in Array(root, "clients"))
            {
                store.Clients.Add(new ClientAccount
                {
                    Rollup = Required(c, "rollup"),
                    Name = (string)c["name"],
                    Domains = Array(c, "domains").Select(d => ((string)d).ToLowerInvariant()).ToArray(),
                    EnableAgentChat = (bool?)c["enableAgentChat"] ?? false,
                    EnableRegistration = (bool?)c["enableRegistration"] ?? false,
                    DefaultCountryCode = (string)c["defaultCountryCode"],
                    PrivacyPolicyUrl = (string)c["privacyPolicyUrl"] ?? string.Empty,
                    Countries = Array(c, "countries"),
                    Resources = Array(c, "resources"),
                    NotificationTypes = Array(c, "notificationTypes"),
                    Tools = c["tools"] as JObject ?? new JObject(),
                    OfficeLocations = c["officeLocations"] as JObject ?? new JObject { ["locationType"] = "office", ["locations"] = new JArray() },
                    PreferredHotels = c["preferredHotels"] as JObject ?? new JObject { ["locationType"] = "hotel", ["locations"] = new JArray() },
                    News = c["news"] as JObject ?? new JObject { ["clientName"] = (string)c["name"], ["categories"] = new JArray() },
                    Vendors = c["vendors"] as JObject ?? new JObject { ["airVendors"] = new JArray(), ["carVendors"] = new JArray(), ["hotelVendors"] = new JArray() },
                    UserDefaults = c["userDefaults"] as JObject ?? new JObject()
                });
            }

            foreach (JObject u in Array(root, "users"))
            {
                var user = new UserAccount
                {
                    UserId = Required(u, "userId"),
                    Uid = (string)u["uid"] ?? Guid.NewGuid().ToString(),
                    UserName = Required(u, "userName"),
                    Password = Required(u, "password"),
                    Email = Required(u, "email"),
                    FirstName = (string)u["firstName"] ?? string.Empty,
                    LastName = (string)u["lastName"] ?? string.Empty,
                    WorkCountry = (string)u["workCountry"],
                    CanMasquerade = (bool?)u["canMasquerade"] ?? false,
                    Client = store.Clients.FirstOrDefault(c => c.Rollup == (string)u["client"])
                             ?? throw new InvalidDataException($"User {u["email"]}: unknown client '{u["client"]}'."),
                    Profile = u["profile"] as JObject ?? new JObject(),
                    Alerts = Array(u, "alerts").Cast<JObject>().ToList(),
                    Trips = Array(u, "trips").Cast<JObject>().ToList(),
                    Memberships = u["memberships"] as JObject,
                    Invoices = Array(u, "invoices").Cast<JObject>().ToList()
                };

                if (user.UserId.Any(ch => !(char.IsLetterOrDigit(ch) || ch == '-' || ch == '_' || ch == '.')))
                {
                    throw new InvalidDataException($"User {user.Email}: the userId is also the token and a path segment, keep it to letters, digits, '-', '_' and '.'.");
                }

                ReadSettings(u["pushSettings"], user.PushSettings);
                ReadSettings(u["emailSettings"], user.EmailSettings);
                foreach (JObject s in Array(u, "calendarSubscriptions"))
                {
                    user.CalendarSubscriptions.Add(new CalendarSubscription
                    {
                        Uid = Guid.Parse(Required(s, "uid")),
                        Email = Required(s, "email"),
                        Created = DateTimeOffset.Parse((string)s["created"] ?? RelativeDates.FormatUtc(now), CultureInfo.InvariantCulture)
                    });
                }

                foreach (var trip in user.Trips)
                {
                    TripRules.Check(trip, $"user {user.Email}");
                }

                store.Users.Add(user);
            }

            foreach (JObject u in Array(root, "users"))
            {
                var user = store.FindByEmail((string)u["email"]);
                foreach (var email in Array(u, "arranges"))
                {
                    user.Arranges.Add(store.FindByEmail((string)email)
                                      ?? throw new InvalidDataException($"User {user.Email} arranges unknown user {email}."));
                }
            }

            if (store.Users.GroupBy(x => x.UserId).Any(g => g.Count() > 1) ||
                store.Users.GroupBy(x => x.Email.ToLowerInvariant()).Any(g => g.Count() > 1))
            {
                throw new InvalidDataException("Two users share a userId or an e-mail address.");
            }

            foreach (JObject s in Array(root, "shares"))
            {
                store.Shares.Add(new Share
                {
                    SharedId = Guid.Parse(Required(s, "sharedId")).ToString(),
                    Owner = store.FindByEmail(Required(s, "owner")) ?? throw new InvalidDataException($"Share {s["sharedId"]}: unknown owner."),
                    Viewer = store.FindByEmail(Required(s, "viewer")) ?? throw new InvalidDataException($"Share {s["sharedId"]}: unknown viewer."),
                    TripId = (string)s["tripId"] ?? string.Empty,
                    ShareAlerts = (bool?)s["shareAlerts"] ?? false,
                    State = (ShareState)Enum.Parse(typeof(ShareState), (string)s["state"] ?? "Pending", true)
                });
            }

            foreach (JObject a in Array(root, "airports"))
            {
                store.Airports[Required(a, "code")] = a;
            }

            store.FlightSchedules = Array(root, "flightSchedules").Cast<JObject>().ToList();

            foreach (JObject w in Array(root, "weather"))
            {
                store.Weather[Required(w, "cityCode")] = Array(w, "pattern");
            }

            store.Places = Array(root, "places").Cast<JObject>().ToList();
            return store;
        }

        private static void ReadSettings(JToken token, Dictionary<string, bool> into)
        {
            if (token is JObject settings)
            {
                foreach (var p in settings.Properties())
                {
                    into[p.Name] = (bool)p.Value;
                }
            }
        }

        private static JArray Array(JToken parent, string name) => parent[name] as JArray ?? new JArray();

        private static string Required(JObject o, string name)
        {
            var value = (string)o[name];
            if (string.IsNullOrEmpty(value))
            {
                throw new InvalidDataException($"Missing '{name}' at {o.Path}.");
            }

            return value;
        }

        public UserAccount FindByToken(string token) =>
            string.IsNullOrEmpty(token) ? null : Users.FirstOrDefault(u => u.UserId == token);

        public UserAccount FindByEmail(string email) =>
            string.IsNullOrWhiteSpace(email) ? null : Users.FirstOrDefault(u => string.Equals(u.Email, email.Trim(), StringComparison.OrdinalIgnoreCase));

        public UserAccount FindByLogin(string userName) =>
            string.IsNullOrWhiteSpace(userName)
                ? null
                : Users.FirstOrDefault(u => string.Equals(u.UserName, userName.Trim(), StringComparison.OrdinalIgnoreCase))
                  ?? FindByEmail(userName);

        public ClientAccount FindClientByDomain(string domain) =>
            string.IsNullOrWhiteSpace(domain) ? null : Clients.FirstOrDefault(c => c.Domains.Contains(domain.Trim().ToLowerInvariant()));

        public static string DomainOf(string email)
        {
            int at = email?.LastIndexOf('@') ?? -1;
            return at < 0 ? null : email.Substring(at + 1);
        }
    }
}
