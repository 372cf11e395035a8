// Stand-in for the Dash backend: the user, the people who share trips or whose trips one arranges, shares, alerts and notification settings.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace DashServer
{
    public static class UserRoutes
    {
        private static readonly string[] ProfileKeys =
        {
            "enableAlternateFlights", "noTripMessage", "supportNumber", "supportHours", "latestVersion", "enableTripPrep", "bookingTools", "phoneNumbers"
        };

        public static void Map(Routes r)
        {
            r.Api("GET", "/api/user", call => Reply.Ok(UserJson(call.Store, call.User, call.Now)));
            r.Api("GET", "/api/user/summaries", SharedSummaries);
            r.Api("GET", "/api/user/arranged", ArrangedSummaries);
            r.Api("POST", "/api/share", ShareNew);
            r.Api("PUT", "/api/share/update", ShareUpdate);
            r.Api("DELETE", "/api/share/{sharedId}", ShareDelete);
            r.Api("PUT", "/api/share", ShareRespond);
            r.Api("PUT", "/api/notification", AlertsRead);
            r.Api("DELETE", "/api/notification", AlertsDelete);
            r.Api("POST", "/api/notification", PushToken);
            r.Api("GET", "/api/notification/type", call => Reply.Ok(new JArray(call.User.Client.NotificationTypes.OfType<JObject>()
                .Select(t => new JObject { ["type"] = t["type"], ["title"] = t["title"] }))));
            r.Api("GET", "/api/notification/setting", call => Reply.Ok(Settings(call.User, call.User.PushSettings, "push")));
            r.Api("POST", "/api/notification/setting", call => SaveSettings(call, call.User.PushSettings));
            r.Api("GET", "/api/notification/email", call => Reply.Ok(Settings(call.User, call.User.EmailSettings, "email")));
            r.Api("POST", "/api/notification/email", call => SaveSettings(call, call.User.EmailSettings));
        }

        private static JToken Profile(UserAccount user, string key) =>
            (user.Profile[key] ?? user.Client.UserDefaults[key])?.DeepClone();

        public static JObject UserJson(DataStore store, UserAccount user, DateTimeOffset now) => new JObject
        {
            ["uid"] = user.Uid,
            ["userId"] = user.UserId,
            ["firstName"] = user.FirstName,
            ["lastName"] = user.LastName,
            ["email"] = user.Email,
            ["rollup"] = user.Client.Rollup,
            ["enableAlternateFlights"] = Profile(user, "enableAlternateFlights") ?? false,
            ["privacyPolicyURL"] = user.Client.PrivacyPolicyUrl,
            ["noTripMessage"] = Profile(user, "noTripMessage") ?? string.Empty,
            ["hasTrips"] = TripRules.Upcoming(user, now).Any(),
            ["hasPreviousTrips"] = TripRules.Previous(user, now).Any(),
            ["supportNumber"] = Profile(user, "supportNumber") ?? string.Empty,
            ["supportHours"] = Profile(user, "supportHours") ?? string.Empty,
            ["latestVersion"] = Profile(user, "latestVersion") ?? string.Empty,
            ["enableTripPrep"] = Profile(user, "enableTripPrep") ?? false,
            ["sharedTrips"] = new JArray(SharedTrips(store, user)),
            ["bookingTools"] = Profile(user, "bookingTools") ?? new JArray(),
            ["alerts"] = new JArray(user.Alerts.Select(a => a.DeepClone())),
            ["phoneNumbers"] = Profile(user, "phoneNumbers") ?? new JArray()
        };

        private static string TripName(Share share) =>
            string.IsNullOrEmpty(share.TripId) ? string.Empty : (string)TripRules.FindTrip(share.Owner, share.TripId)?["title"] ?? share.TripId;

        private static JObject SharedTripJson(Share share, UserAccount person, string status) => new JObject
        {
            ["sharedId"] = share.SharedId,
            ["firstName"] = person.FirstName,
            ["lastName"] = person.LastName,
            ["email"] = person.Email,
            ["tripName"] = TripName(share),
            ["status"] = status,
            ["shareAlerts"] = share.ShareAlerts
        };

        /// <summary>The shares as the user sees them: those he made, and those made to him.</summary>
        private static IEnumerable<JObject> SharedTrips(DataStore store, UserAccount user)
        {
            foreach (var share in store.Shares.Where(s => s.Owner == user))
            {
                string status = share.State == ShareState.Pending ? "PendingViewingMySharedTrips"
                    : share.State == ShareState.Accepted ? "ViewingMySharedTrips"
                    : "RejectedViewingMySharedTrips";
                yield return SharedTripJson(share, share.Viewer, status);
            }

            foreach (var share in store.Shares.Where(s => s.Viewer == user && s.State != ShareState.Rejected))
            {
                yield return SharedTripJson(share, share.Owner,
                    share.State == ShareState.Accepted ? "SharedTripsWithMe" : "RequestingSharedTripsWithMe");
            }
        }

        private static JObject SummaryJson(DataStore store, UserAccount viewer, UserAccount owner, DateTimeOffset now)
        {
            var visibleUpcoming = TripRules.Visible(store, viewer, owner, TripRules.Upcoming(owner, now)).ToList();
            var visiblePrevious = TripRules.Visible(store, viewer, owner, TripRules.Previous(owner, now)).ToList();
            var tripIds = new HashSet<string>(visibleUpcoming.Concat(visiblePrevious).Select(TripRules.Id), StringComparer.OrdinalIgnoreCase);
            var shares = TripRules.AcceptedShares(store, owner, viewer);
            bool arranged = viewer.Arranges.Contains(owner);
            bool allTrips = arranged || shares.Any(s => string.IsNullOrEmpty(s.TripId));
            bool alerts = arranged || shares.Any(s => s.ShareAlerts);

            var phones = Profile(owner, "phoneNumbers") as JArray ?? new JArray();
            foreach (var phone in phones.OfType<JObject>())
            {
                phone.Remove("timezone");
            }

            return new JObject
            {
                ["userId"] = owner.UserId,
                ["firstName"] = owner.FirstName,
                ["lastName"] = owner.LastName,
                ["email"] = owner.Email,
                ["enableAlternateFlights"] = Profile(owner, "enableAlternateFlights") ?? false,
                ["privacyPolicyURL"] = owner.Client.PrivacyPolicyUrl,
                ["noTripMessage"] = Profile(owner, "noTripMessage") ?? string.Empty,
                ["hasTrips"] = visibleUpcoming.Any(),
                ["hasPreviousTrips"] = visiblePrevious.Any(),
                ["alerts"] = new JArray(alerts
                    ? owner.Alerts.Where(a => (string)a["type"] != Alerts.TripInvite)
                        .Where(a => string.IsNullOrEmpty((string)a["tripId"]) ? allTrips : tripIds.Contains((string)a["tripId"]))
                        .Select(a => a.DeepClone())
                    : Enumerable.Empty<JToken>()),
                ["phoneNumbers"] = phones
            };
        }

        private static Reply SharedSummaries(ApiCall call)
        {
            var owners = call.Store.Shares.Where(s => s.Viewer == call.User && s.State == ShareState.Accepted)
                .Select(s => s.Owner).Distinct();
            return Reply.Ok(new JArray(owners.Select(o => SummaryJson(call.Store, call.User, o, call.Now))));
        }

        private static Reply ArrangedSummaries(ApiCall call) =>
            Reply.Ok(new JArray(call.User.Arranges.Select(o => SummaryJson(call.Store, call.User, o, call.Now))));

        private static Reply ShareNew(ApiCall call)
        {
            string emails = call.BodyString("email");
            string tripId = call.BodyString("tripId") ?? string.Empty;
            bool shareAlerts = (bool?)call.BodyObject?["shareAlerts"] ?? false;
            var addresses = (emails ?? string.Empty).Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(e => e.Trim()).Where(e => e.Length > 0).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            if (addresses.Count == 0)
            {
                return Reply.Message(400, "Enter the e-mail address of the person to share with.");
            }

            JObject trip = null;
            if (!string.IsNullOrEmpty(tripId) && (trip = TripRules.FindTrip(call.User, tripId)) == null)
            {
                return Reply.Message(404, $"You have no trip {tripId}.");
            }

            var viewers = new List<UserAccount>();
            foreach (var address in addresses)
            {
                if (!AccountRoutes.IsEmail(address))
                {
                    return Reply.Message(400, $"{address} is not an e-mail address.");
                }

                var viewer = call.Store.FindByEmail(address);
                if (viewer == null)
                {
                    return Reply.Message(404, $"{address} has no Dash account.");
                }

                if (viewer == call.User)
                {
                    return Reply.Message(400, "You can't share trips with yourself.");
                }

                if (call.Store.Shares.Any(s => s.Owner == call.User && s.Viewer == viewer && s.State != ShareState.Rejected &&
                                               string.Equals(s.TripId, tripId, StringComparison.OrdinalIgnoreCase)))
                {
                    return Reply.Message(409, $"You already share {(trip == null ? "your trips" : (string)trip["title"])} with {viewer.Email}.");
                }

                viewers.Add(viewer);
            }

            var made = new JArray();
            foreach (var viewer in viewers)
            {
                var share = new Share
                {
                    SharedId = Guid.NewGuid().ToString(),
                    Owner = call.User,
                    Viewer = viewer,
                    TripId = trip == null ? string.Empty : TripRules.Id(trip),
                    ShareAlerts = shareAlerts,
                    State = ShareState.Pending
                };
                call.Store.Shares.Add(share);
                Alerts.Add(viewer, Alerts.TripInvite, "info", "Trip sharing request",
                    $"{call.User.FullName} wants to share {(trip == null ? "all trips" : (string)trip["title"])} with you.",
                    call.Now, share.TripId, share.SharedId);
                made.Add(SharedTripJson(share, viewer, "PendingViewingMySharedTrips"));
            }

            return Reply.With(201, made);
        }

        private static Share FindShare(ApiCall call, string sharedId, bool viewerOnly = false) =>
            call.Store.Shares.FirstOrDefault(s => string.Equals(s.SharedId, sharedId?.Trim(), StringComparison.OrdinalIgnoreCase) &&
                                                  (s.Viewer == call.User || (!viewerOnly && s.Owner == call.User)));

        private static void RemoveInvite(Share share) =>
            share.Viewer.Alerts.RemoveAll(a => (string)a["type"] == Alerts.TripInvite && (string)a["data"] == share.SharedId);

        private static Reply ShareUpdate(ApiCall call)
        {
            var share = FindShare(call, call.BodyString("sharedId"));
            if (share == null)
            {
                return Reply.Message(404, "That share no longer exists.");
            }

            if (call.BodyObject["shareAlerts"] == null)
            {
                return Reply.Message(400, "shareAlerts is required.");
            }

            share.ShareAlerts = (bool)call.BodyObject["shareAlerts"];
            return Reply.Message(200, string.Empty);
        }

        private static Reply ShareDelete(ApiCall call)
        {
            var share = FindShare(call, call.Route("sharedId"));
            if (share == null)
            {
                return Reply.Message(404, "That share no longer exists.");
            }

            call.Store.Shares.Remove(share);
            RemoveInvite(share);
            return Reply.Message(200, string.Empty);
        }

        private static Reply ShareRespond(ApiCall call)
        {
            var share = FindShare(call, call.BodyString("sharedId"), viewerOnly: true);
            if (share == null)
            {
                return Reply.Message(404, "That share request no longer exists.");
            }

            if (call.BodyObject["accepted"] == null)
            {
                return Reply.Message(400, "accepted is required.");
            }

            if (share.State != ShareState.Pending)
            {
                return Reply.Message(409, "You have already answered this share request.");
            }

            bool accepted = (bool)call.BodyObject["accepted"];
            share.State = accepted ? ShareState.Accepted : ShareState.Rejected;
            RemoveInvite(share);
            string what = string.IsNullOrEmpty(share.TripId) ? "your trips" : TripName(share);
            Alerts.Add(share.Owner, accepted ? "STripShareAccepted" : "STripShareDeclined", "info",
                accepted ? "Trip sharing accepted" : "Trip sharing declined",
                $"{call.User.FullName} {(accepted ? "accepted" : "declined")} your invitation to view {what}.",
                call.Now, share.TripId, share.SharedId);
            return Reply.Message(200, accepted
                ? $"You can now see the trips {share.Owner.FullName} shares with you."
                : $"You declined the trips of {share.Owner.FullName}.");
        }

        private static List<string> Values(ApiCall call) =>
            (call.BodyObject?["values"] as JArray)?.Select(v => (string)v).ToList();

        private static Reply AlertsRead(ApiCall call)
        {
            var ids = Values(call);
            if (ids == null)
            {
                return Reply.Message(400, "values (the alert ids) is required.");
            }

            int count = 0;
            foreach (var alert in call.User.Alerts.Where(a => ids.Contains((string)a["alertId"])))
            {
                alert["read"] = true;
                count++;
            }

            return Reply.Ok(new JObject { ["updated"] = count, ["message"] = string.Empty });
        }

        private static Reply AlertsDelete(ApiCall call)
        {
            var ids = Values(call);
            if (ids == null)
            {
                return Reply.Message(400, "values (the alert ids) is required.");
            }

            int count = call.User.Alerts.RemoveAll(a => ids.Contains((string)a["alertId"]));
            return Reply.Ok(new JObject { ["deleted"] = count, ["message"] = string.Empty });
        }

        private static Reply PushToken(ApiCall call)
        {
            if (call.BodyObject == null || call.BodyObject["pushToken"] == null)
            {
                return Reply.Message(400, "pushToken is required (\"\" unregisters the device).");
            }

            string token = call.BodyString("pushToken");
            call.User.PushToken = string.IsNullOrEmpty(token) ? null : token;
            return Reply.Ok(new JObject { ["message"] = string.Empty });
        }

        private static JArray Settings(UserAccount user, Dictionary<string, bool> saved, string defaultKey) =>
            new JArray(user.Client.NotificationTypes.OfType<JObject>().Select(t => new JObject
            {
                ["type"] = t["type"],
                ["title"] = t["title"],
                ["enabled"] = saved.TryGetValue((string)t["type"], out var on) ? on : (bool?)t[defaultKey] ?? true
            }));

        private static Reply SaveSettings(ApiCall call, Dictionary<string, bool> saved)
        {
            if (!(call.Body is JArray items) || items.Count == 0)
            {
                return Reply.Message(400, "Send a list of settings: [{\"type\",\"enabled\"}].");
            }

            var known = call.User.Client.NotificationTypes.Select(t => (string)t["type"]).ToList();
            foreach (JObject item in items)
            {
                string type = (string)item["type"];
                if (!known.Contains(type) || item["enabled"] == null)
                {
                    return Reply.Message(400, $"Unknown notification type '{type}'.");
                }
            }

            foreach (JObject item in items)
            {
                saved[(string)item["type"]] = (bool)item["enabled"];
            }

            return Reply.Ok(new JObject { ["message"] = string.Empty });
        }
    }
}
