// Stand-in for the Dash backend: which trips a user sees, and the checks that keep trip JSON readable by the client.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace DashServer
{
    public static class TripRules
    {
        // Keys the client maps onto int foreign keys or onto types it can't create.
        private static readonly string[] ForbiddenInSegment = { "tripId", "alert", "parent", "weatherData", "collectionId" };
        private static readonly string[] ForbiddenInPlace = { "tripId", "segmentId", "currentTripId" };
        private static readonly string[] ForbiddenInTool = { "tripId", "segmentId" };

        /// <summary>Throws when a trip of the data file would break the client's reader.</summary>
        public static void Check(JObject trip, string owner)
        {
            string where = $"{owner}, trip {(string)trip["tripId"] ?? "?"}";
            if (string.IsNullOrEmpty((string)trip["tripId"]))
            {
                throw new InvalidDataException($"{where}: a trip needs a tripId.");
            }

            Forbid(trip, where, "collectionId");
            CheckPlace(trip["start"] as JObject, where + " start");
            CheckPlace(trip["end"] as JObject, where + " end");
            foreach (var tool in Children(trip, "tools"))
            {
                Forbid(tool, where + " tool", ForbiddenInTool);
            }

            foreach (var segment in Children(trip, "segments"))
            {
                string s = $"{where} segment {(string)segment["segmentId"] ?? "?"}";
                Forbid(segment, s, ForbiddenInSegment);
                if (segment["segmentId"] != null && segment["segmentId"].Type != JTokenType.String)
                {
                    throw new InvalidDataException($"{s}: segmentId must be a string.");
                }

                CheckPlace(segment["start"] as JObject, s + " start");
                CheckPlace(segment["end"] as JObject, s + " end");
                foreach (var child in Children(segment, "footer").Concat(Children(segment, "tools")).Concat(Children(segment, "hotelAmenities")))
                {
                    Forbid(child, s, "segmentId", "tripId");
                }

                if (segment["checkIn"] is JObject checkIn)
                {
                    Forbid(checkIn, s + " checkIn", "segmentId");
                }
            }
        }

        private static void CheckPlace(JObject place, string where)
        {
            if (place == null)
            {
                throw new InvalidDataException($"{where}: missing.");
            }

            Forbid(place, where, ForbiddenInPlace);
            string date = (string)place["date"];
            if (string.IsNullOrEmpty(date) || date.EndsWith("Z", StringComparison.OrdinalIgnoreCase) ||
                !DateTimeOffset.TryParse(date, CultureInfo.InvariantCulture, DateTimeStyles.None, out _) ||
                (date.LastIndexOf('+') < 10 && date.LastIndexOf('-') < 10))
            {
                throw new InvalidDataException($"{where}: the date '{date}' must carry an explicit offset (not Z).");
            }
        }

        private static void Forbid(JObject o, string where, params string[] keys)
        {
            foreach (var p in o.Properties())
            {
                if (keys.Any(k => string.Equals(k, p.Name, StringComparison.OrdinalIgnoreCase)))
                {
                    throw new InvalidDataException($"{where}: the key '{p.Name}' must not be sent (the client reads it as an int foreign key or an abstract type).");
                }
            }
        }

        private static IEnumerable<JObject> Children(JObject o, string name) =>
            (o[name] as JArray ?? new JArray()).OfType<JObject>();

        public static DateTimeOffset Start(JObject trip) => Parse(trip["start"]?["date"]);

        public static DateTimeOffset End(JObject trip) => Parse(trip["end"]?["date"]);

        private static DateTimeOffset Parse(JToken date) =>
            DateTimeOffset.Parse((string)date, CultureInfo.InvariantCulture);

        public static string Id(JObject trip) => (string)trip["tripId"];

        /// <summary>Trips still to come or under way, the earliest first.</summary>
        public static IEnumerable<JObject> Upcoming(UserAccount user, DateTimeOffset now) =>
            user.Trips.Where(t => End(t) >= now).OrderBy(Start);

        /// <summary>Trips that are over, the latest first.</summary>
        public static IEnumerable<JObject> Previous(UserAccount user, DateTimeOffset now) =>
            user.Trips.Where(t => End(t) < now).OrderByDescending(Start);

        /// <summary>The trip under way, or else the next one.</summary>
        public static JObject Current(UserAccount user, DateTimeOffset now) => Upcoming(user, now).FirstOrDefault();

        /// <summary>The shares through which <paramref name="viewer"/> sees the trips of <paramref name="owner"/>.</summary>
        public static List<Share> AcceptedShares(DataStore store, UserAccount owner, UserAccount viewer) =>
            store.Shares.Where(s => s.Owner == owner && s.Viewer == viewer && s.State == ShareState.Accepted).ToList();

        /// <summary>Whether the viewer may see the owner's trips at all (own, arranged, or shared).</summary>
        public static bool MaySee(DataStore store, UserAccount viewer, UserAccount owner) =>
            viewer == owner || viewer.Arranges.Contains(owner) || AcceptedShares(store, owner, viewer).Any();

        /// <summary>The owner's trips that the viewer may see.</summary>
        public static IEnumerable<JObject> Visible(DataStore store, UserAccount viewer, UserAccount owner, IEnumerable<JObject> trips)
        {
            if (viewer == owner || viewer.Arranges.Contains(owner))
            {
                return trips;
            }

            var shares = AcceptedShares(store, owner, viewer);
            if (shares.Any(s => string.IsNullOrEmpty(s.TripId)))
            {
                return trips;
            }

            return trips.Where(t => shares.Any(s => string.Equals(s.TripId, Id(t), StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>The trip as the client gets it: a copy, with the cancellation state of the owner applied.</summary>
        public static JObject ForClient(UserAccount owner, JObject trip)
        {
            var copy = (JObject)trip.DeepClone();
            if (owner.CancellationRequests.Contains(Id(trip)))
            {
                copy["cancellable"] = false;
            }

            return copy;
        }

        public static JObject FindTrip(UserAccount user, string tripId) =>
            user.Trips.FirstOrDefault(t => string.Equals(Id(t), tripId, StringComparison.OrdinalIgnoreCase));
    }
}
