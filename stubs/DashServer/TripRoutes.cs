// Stand-in for the Dash backend: trips (current, summaries, previous), alternate flights, cancellation, weather.
using System;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace DashServer
{
    public static class TripRoutes
    {
        public static void Map(Routes r)
        {
            r.Api("GET", "/api/trip/current", Current);
            r.Api("GET", "/api/trip/summary/{userId}", Summary);
            r.Api("GET", "/api/trip/previous/{userId?}", PreviousTrips);
            r.Api("GET", "/api/trip/flights/{tripId}", AlternateFlights);
            r.Api("DELETE", "/api/trip/cancel/{tripId}", Cancel);
            r.Api("GET", "/api/test/checkin/flight", CheckInFlights);
            r.Api("GET", "/api/weather/{cityCode}", Weather);
        }

        private static Reply Current(ApiCall call)
        {
            var user = call.User;
            var current = TripRules.Current(user, call.Now);
            return Reply.Ok(new JObject
            {
                // A user without a trip gets a current trip with no segments: My Trip then says "No upcoming trips".
                ["currentTrip"] = current == null ? new JObject { ["segments"] = new JArray(), ["tools"] = new JArray() } : TripRules.ForClient(user, current),
                ["trips"] = new JArray(TripRules.Upcoming(user, call.Now).Select(t => TripRules.ForClient(user, t))),
                ["userId"] = user.UserId
            });
        }

        /// <summary>The other user whose trips are asked for, with the check that the caller may see them.</summary>
        private static Reply OtherUser(ApiCall call, string userId, out UserAccount owner)
        {
            owner = string.IsNullOrEmpty(userId) ? call.User : call.Store.FindByToken(userId);
            if (owner == null)
            {
                return Reply.Message(404, $"No user {userId}.");
            }

            if (!TripRules.MaySee(call.Store, call.User, owner))
            {
                return Reply.Message(403, $"{owner.FullName} does not share trips with you.");
            }

            return null;
        }

        private static Reply Summary(ApiCall call)
        {
            var refused = OtherUser(call, call.Route("userId"), out var owner);
            if (refused != null)
            {
                return refused;
            }

            var trips = TripRules.Visible(call.Store, call.User, owner, TripRules.Upcoming(owner, call.Now));
            return Reply.Ok(new JArray(trips.Select(t => TripRules.ForClient(owner, t))));
        }

        private static Reply PreviousTrips(ApiCall call)
        {
            var refused = OtherUser(call, call.Route("userId"), out var owner);
            if (refused != null)
            {
                return refused;
            }

            var trips = TripRules.Visible(call.Store, call.User, owner, TripRules.Previous(owner, call.Now));
            return Reply.Ok(new JArray(trips.Select(t => TripRules.ForClient(owner, t))));
        }

        private static Reply AlternateFlights(ApiCall call)
        {
            var refused = OtherUser(call, call.Query("userId"), out var owner);
            if (refused != null)
            {
                return refused;
            }

            string tripId = call.Route("tripId");
            if (TripRules.FindTrip(owner, tripId) == null)
            {
                return Reply.Message(404, $"No trip {tripId}.");
            }

            string from = call.Query("startAirportCode");
            string to = call.Query("endAirportCode");
            string localTime = call.Query("userLocalTime");
            if (string.IsNullOrEmpty(from) || string.IsNullOrEmpty(to) || string.IsNullOrEmpty(localTime) ||
                !DateTime.TryParseExact(localTime.Length >= 10 ? localTime.Substring(0, 10) : localTime, "yyyy-MM-dd",
                    CultureInfo.InvariantCulture, DateTimeStyles.None, out var day))
            {
                return Reply.Message(400, "startAirportCode, endAirportCode and userLocalTime (yyyy-MM-ddThh:mm) are required.");
            }

            string[] vendors = (call.Query("vendorsToInclude") ?? string.Empty)
                .Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            return Reply.Ok(FlightSearch.Find(call.Store, from, to, day, vendors, call.Now));
        }

        private static Reply Cancel(ApiCall call)
        {
            string tripId = call.Route("tripId");
            var trip = TripRules.FindTrip(call.User, tripId);
            if (trip == null)
            {
                return Reply.Message(404, $"No trip {tripId}.");
            }

            if (call.User.CancellationRequests.Contains(tripId))
            {
                return Reply.Message(409, $"The cancellation of trip {tripId} has already been requested.");
            }

            if (!((bool?)trip["cancellable"] ?? false) || TripRules.End(trip) < call.Now)
            {
                return Reply.Message(409, $"Trip {tripId} can't be cancelled in the app. Call your travel advisor.");
            }

            call.User.CancellationRequests.Add(tripId);
            Alerts.Add(call.User, "CancelRequest", "info", "Cancellation requested",
                $"We received your request to cancel {(string)trip["title"]} ({tripId}). Your travel advisor will confirm it.",
                call.Now, tripId);
            return Reply.Message(202, $"Your request to cancel trip {tripId} has been sent to your travel advisor.");
        }

        private static Reply CheckInFlights(ApiCall call)
        {
            var now = call.Now;
            var trips = TripRules.Upcoming(call.User, now).Where(t =>
                (t["segments"] as JArray ?? new JArray()).OfType<JObject>().Any(s =>
                    (string)s["segmentType"] == "flight" && s["checkIn"] is JObject &&
                    DateTimeOffset.TryParse((string)s["start"]?["date"], CultureInfo.InvariantCulture, DateTimeStyles.None, out var start) &&
                    start > now && start - now <= TimeSpan.FromHours(24)));
            return Reply.Ok(new JArray(trips.Select(t => TripRules.ForClient(call.User, t))));
        }

        private static Reply Weather(ApiCall call)
        {
            string code = call.Route("cityCode");
            if (!call.Store.Weather.TryGetValue(code, out var pattern) || pattern.Count == 0)
            {
                return Reply.Message(404, $"No weather for {code}.");
            }

            var today = call.Now.Date;
            var days = new JArray();
            for (int i = 0; i < 10; i++)
            {
                var day = (JObject)pattern[i % pattern.Count].DeepClone();
                day["date"] = today.AddDays(i).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "T00:00+00:00";
                days.Add(day);
            }

            return Reply.Ok(days);
        }
    }
}
