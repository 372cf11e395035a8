// Stand-in for the Dash backend: alternate flights, built from the daily flight schedules of the data file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace DashServer
{
    public static class FlightSearch
    {
        private static readonly TimeSpan MinLayover = TimeSpan.FromMinutes(40);
        private static readonly TimeSpan MaxLayover = TimeSpan.FromHours(5);

        private sealed class Leg
        {
            public JObject Schedule;
            public string From;
            public string To;
            public DateTimeOffset Departs;
            public DateTimeOffset Arrives;
        }

        /// <summary>Non-stop and one-stop flights from one airport to another that leave on the given local day and haven't left yet.</summary>
        public static JArray Find(DataStore store, string from, string to, DateTime day, string[] vendors, DateTimeOffset now)
        {
            var options = new List<List<Leg>>();
            foreach (var leg in LegsFrom(store, from, day))
            {
                if (Same(leg.To, to))
                {
                    options.Add(new List<Leg> { leg });
                    continue;
                }

                foreach (var next in LegsFrom(store, leg.To, leg.Arrives.Date).Concat(LegsFrom(store, leg.To, leg.Arrives.Date.AddDays(1))))
                {
                    var layover = next.Departs - leg.Arrives;
                    if (Same(next.To, to) && layover >= MinLayover && layover <= MaxLayover)
                    {
                        options.Add(new List<Leg> { leg, next });
                    }
                }
            }

            var result = new JArray();
            foreach (var option in options
                         .Where(o => o[0].Departs > now)
                         .Where(o => vendors.Length == 0 || o.All(l => vendors.Contains((string)l.Schedule["vendor"], StringComparer.OrdinalIgnoreCase)))
                         .OrderBy(o => o[0].Departs).ThenBy(o => o.Last().Arrives))
            {
                var flights = new JArray();
                for (int i = 0; i < option.Count; i++)
                {
                    flights.Add(FlightJson(store, option[i], i + 1 < option.Count ? option[i + 1] : null));
                }

                result.Add(new JObject
                {
                    ["flights"] = flights,
                    ["duration"] = (int)(option.Last().Arrives - option[0].Departs).TotalMinutes
                });
            }

            return result;
        }

        private static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        private static IEnumerable<Leg> LegsFrom(DataStore store, string airport, DateTime localDay)
        {
            if (!store.Airports.TryGetValue(airport, out var origin))
            {
                yield break;
            }

            var originZone = RelativeDates.FindZone((string)origin["timeZone"]);
            foreach (var schedule in store.FlightSchedules.Where(s => Same((string)s["from"], airport)))
            {
                if (!store.Airports.TryGetValue((string)schedule["to"], out var destination))
                {
                    continue;
                }

                var local = localDay.Date.Add(TimeSpan.Parse((string)schedule["departs"], CultureInfo.InvariantCulture));
                var departs = new DateTimeOffset(local, originZone.GetUtcOffset(local));
                var arrives = TimeZoneInfo.ConvertTime(departs.AddMinutes((int)schedule["durationMinutes"]),
                    RelativeDates.FindZone((string)destination["timeZone"]));
                yield return new Leg { Schedule = schedule, From = airport, To = (string)schedule["to"], Departs = departs, Arrives = arrives };
            }
        }

        private static JObject FlightJson(DataStore store, Leg leg, Leg next)
        {
            var s = leg.Schedule;
            string vendor = (string)s["vendor"];
            string operatedBy = (string)s["operatedBy"] ?? vendor;
            return new JObject
            {
                ["marketingVendor"] = Vendor(store, vendor),
                ["operatingVendor"] = Vendor(store, operatedBy),
                ["flightNumber"] = (string)s["flightNumber"],
                ["startDateTime"] = RelativeDates.FormatWithOffset(leg.Departs),
                ["startDateTimeUTC"] = RelativeDates.FormatUtc(leg.Departs),
                ["endDateTime"] = RelativeDates.FormatWithOffset(leg.Arrives),
                ["endDateTimeUTC"] = RelativeDates.FormatUtc(leg.Arrives),
                ["dayChange"] = (int)(leg.Arrives.Date - leg.Departs.Date).TotalDays,
                ["startAirport"] = Airport(store, leg.From),
                ["endAirport"] = Airport(store, leg.To),
                ["hasConnectingFlight"] = next != null,
                ["duration"] = (int)(leg.Arrives - leg.Departs).TotalMinutes,
                ["layoverDuration"] = next == null ? 0 : (int)(next.Departs - leg.Arrives).TotalMinutes,
                ["availability"] = new JArray(((s["seats"] as JObject) ?? new JObject()).Properties()
                    .Select(p => new JObject { ["classDescription"] = p.Name, ["availableSeats"] = (int)p.Value }))
            };
        }

        private static JObject Vendor(DataStore store, string code)
        {
            string description = store.Clients
                .SelectMany(c => (c.Vendors["airVendors"] as JArray ?? new JArray()).OfType<JObject>())
                .Where(v => Same((string)v["code"], code))
                .Select(v => (string)v["description"])
                .FirstOrDefault() ?? code;
            return new JObject { ["code"] = code, ["description"] = description };
        }

        private static JObject Airport(DataStore store, string code)
        {
            var a = store.Airports[code];
            return new JObject
            {
                ["code"] = code,
                ["airport"] = (string)a["airport"],
                ["city"] = (string)a["city"],
                ["state"] = (string)a["state"],
                ["country"] = (string)a["country"]
            };
        }
    }
}
