// Stand-in for the Dash backend: the alerts the server itself raises (share invitations and answers, cancellations).
using System;
using Newtonsoft.Json.Linq;

namespace DashServer
{
    public static class Alerts
    {
        public const string TripInvite = "STripInvite";

        public static JObject Add(UserAccount user, string type, string severity, string title, string summary,
                                  DateTimeOffset now, string tripId = null, string data = null)
        {
            var alert = new JObject
            {
                ["alertId"] = Guid.NewGuid().ToString("N"),
                ["tripId"] = tripId ?? string.Empty,
                ["segment"] = null,
                ["title"] = title,
                ["severity"] = severity,
                ["summary"] = summary,
                ["value"] = string.Empty,
                ["data"] = data ?? string.Empty,
                ["type"] = type,
                ["read"] = false,
                ["sent"] = RelativeDates.FormatUtc(now)
            };
            user.Alerts.Insert(0, alert);
            return alert;
        }
    }
}
