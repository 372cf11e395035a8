// Stand-in for the Google Maps web services (geocode, nearby search, directions, place details), answered from the places of the data file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace DashServer
{
    public static class MapsRoutes
    {
        private const double EarthRadius = 6371000.0;

        private sealed class Place
        {
            public string Id;
            public string Name;
            public string Address;
            public double Lat;
            public double Lng;
            public string[] Types;
        }

        public static void Map(WebApplication app, DataStore store)
        {
            app.MapGet("/maps/api/geocode/json", c => Answer(c, store, Geocode));
            app.MapGet("/maps/api/place/nearbysearch/json", c => Answer(c, store, Nearby));
            app.MapGet("/maps/api/directions/json", c => Answer(c, store, Directions));
            app.MapGet("/maps/api/place/details/json", c => Answer(c, store, Details));
        }

        private static Task Answer(HttpContext c, DataStore store, Func<IQueryCollection, List<Place>, JObject> handler)
        {
            JObject body;
            List<Place> places;
            lock (store.Sync)
            {
                places = AllPlaces(store);
            }

            // With no key configured in the store, every request is answered, even one that sends
            // no key, unlike the Google web services, which answer REQUEST_DENIED when the key is
            // missing.
            if (!string.IsNullOrEmpty(store.GoogleApiKey) && c.Request.Query["key"] != store.GoogleApiKey)
            {
                body = new JObject
                {
                    ["status"] = "REQUEST_DENIED",
                    ["error_message"] = "The provided API key is invalid.",
                    ["results"] = new JArray(),
                    ["routes"] = new JArray()
                };
            }
            else
            {
                body = handler(c.Request.Query, places);
            }

            return Reply.Ok(body).WriteAsync(c, string.Empty);
        }

        private static List<Place> AllPlaces(DataStore store)
        {
            var places = store.Places.Select(p => new Place
            {
                Id = (string)p["placeId"],
                Name = (string)p["name"],
                Address = (string)p["address"],
                Lat = (double)p["lat"],
                Lng = (double)p["lng"],
                Types = (p["types"] as JArray ?? new JArray()).Select(t => (string)t).ToArray()
            }).ToList();

            foreach (var airport in store.Airports.Values.Where(a => a["lat"] != null && a["lng"] != null))
            {
                places.Add(new Place
                {
                    Id = "airport-" + (string)airport["code"],
                    Name = (string)airport["airport"],
                    Address = $"{(string)airport["city"]}, {(string)airport["state"]}, {(string)airport["country"]}".Replace(", ,", ","),
                    Lat = (double)airport["lat"],
                    Lng = (double)airport["lng"],
                    Types = new[] { "airport", "point_of_interest", "establishment" }
                });
            }

            foreach (var client in store.Clients)
            {
                AddLocations(places, client.OfficeLocations["locations"] as JArray, "office-" + client.Rollup);
                AddLocations(places, client.PreferredHotels["locations"] as JArray, "hotel-" + client.Rollup);
            }

            return places.Where(p => !string.IsNullOrEmpty(p.Id)).GroupBy(p => p.Id).Select(g => g.First()).ToList();
        }

        private static void AddLocations(List<Place> places, JArray locations, string prefix)
        {
            foreach (JObject location in locations ?? new JArray())
            {
                if (location["latitude"]?.Type is JTokenType.Float or JTokenType.Integer && location["longitude"]?.Type is JTokenType.Float or JTokenType.Integer)
                {
                    string stateAndCode = $"{(string)location["state"]} {(string)location["postalCode"]}".Trim();
                    string address = string.Join(", ", new[] { (string)location["addressLine1"], (string)location["addressLine2"], (string)location["city"], stateAndCode, (string)location["country"] }
                        .Where(s => !string.IsNullOrWhiteSpace(s)));
                    places.Add(new Place
                    {
                        Id = prefix + "-" + Slug((string)location["name"]),
                        Name = (string)location["name"],
                        Address = address,
                        Lat = (double)location["latitude"],
                        Lng = (double)location["longitude"],
                        Types = new[] { prefix.StartsWith("hotel") ? "lodging" : "establishment", "point_of_interest" }
                    });
                }

                AddLocations(places, location["locations"] as JArray, prefix);
            }
        }

        private static string Slug(string text) =>
            new string((text ?? string.Empty).ToLowerInvariant().Select(ch => char.IsLetterOrDigit(ch) ? ch : '-').ToArray()).Trim('-');

        /// <summary>
        /// Google fills address_components with the parts of the address, but this stub always
        /// gives an empty array, marks every location ROOFTOP and draws a fixed box of 0.0013
        /// degrees around the point as the viewport.
        /// </summary>
        private static JObject PlaceJson(Place p, bool partial = false) => new JObject
        {
            ["address_components"] = new JArray(),
            ["formatted_address"] = p.Address,
            ["vicinity"] = p.Address,
            ["geometry"] = new JObject
            {
                ["location"] = LatLng(p.Lat, p.Lng),
                ["location_type"] = "ROOFTOP",
                ["viewport"] = new JObject
                {
                    ["northeast"] = LatLng(p.Lat + 0.0013, p.Lng + 0.0013),
                    ["southwest"] = LatLng(p.Lat - 0.0013, p.Lng - 0.0013)
                }
            },
            ["partial_match"] = partial,
            ["place_id"] = p.Id,
            ["types"] = new JArray(p.Types),
            ["name"] = p.Name
        };

        private static JObject LatLng(double lat, double lng) => new JObject { ["lat"] = Math.Round(lat, 7), ["lng"] = Math.Round(lng, 7) };

        private static string Norm(string text) =>
            string.Join(" ", (text ?? string.Empty).ToLowerInvariant().Split(new[] { ' ', '\t', '\n' }, StringSplitOptions.RemoveEmptyEntries));

        /// <summary>How well a free-text address names a place: its name counts most, then a street line, then the rest.</summary>
        private static int Score(Place place, string query)
        {
            string name = Norm(place.Name), address = Norm(place.Address);
            int score = 0;
            foreach (var part in query.Split(',').Select(Norm).Where(p => p.Length >= 3))
            {
                if (part == name)
                {
                    score += 4;
                }
                else if (address.Contains(part))
                {
                    score += part.Any(char.IsDigit) && part.Any(char.IsLetter) ? 3 : 1;
                }
                else if (name.Length >= 4 && part.Contains(name))
                {
                    score += 2;
                }
            }

            return score;
        }

        private static Place Resolve(string text, List<Place> places)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }

            if (text.StartsWith("place_id:", StringComparison.Ordinal))
            {
                return places.FirstOrDefault(p => p.Id == text.Substring(9));
            }

            var coordinates = text.Split(',');
            if (coordinates.Length == 2 &&
                double.TryParse(coordinates[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double lat) &&
                double.TryParse(coordinates[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double lng))
            {
                return new Place { Id = string.Empty, Name = text, Address = text, Lat = lat, Lng = lng, Types = new string[0] };
            }

            return Best(text, places).FirstOrDefault();
        }

        private static IEnumerable<Place> Best(string query, List<Place> places)
        {
            var scored = places.Select(p => (Place: p, Score: Score(p, query))).Where(x => x.Score > 0).ToList();
            if (scored.Count == 0)
            {
                return Enumerable.Empty<Place>();
            }

            int best = scored.Max(x => x.Score);
            return scored.Where(x => x.Score == best).Select(x => x.Place);
        }

        /// <summary>The text of a parameter the client may have encoded once more than needed.</summary>
        private static string Text(IQueryCollection query, string name)
        {
            string value = query[name];
            if (value != null && (value.Contains('+') || value.Contains('%')))
            {
                value = WebUtility.UrlDecode(value);
            }

            return value;
        }

        private static JObject Geocode(IQueryCollection query, List<Place> places)
        {
            string address = Text(query, "address");
            if (string.IsNullOrWhiteSpace(address))
            {
                return new JObject { ["status"] = "INVALID_REQUEST", ["error_message"] = "Missing the 'address' parameter.", ["results"] = new JArray() };
            }

            var found = Best(address, places).Take(5).ToList();
            return new JObject
            {
                ["results"] = new JArray(found.Select(p => PlaceJson(p, found.Count > 1))),
                ["status"] = found.Count == 0 ? "ZERO_RESULTS" : "OK"
            };
        }

        private static JObject Nearby(IQueryCollection query, List<Place> places)
        {
            var origin = Resolve(query["location"], places);
            if (origin == null || origin.Id != string.Empty)
            {
                return new JObject { ["status"] = "INVALID_REQUEST", ["error_message"] = "location must be 'lat,lng'.", ["results"] = new JArray() };
            }

            // Google requires a radius unless rankby=distance is set, and rejects a radius sent
            // together with rankby=distance. This stub instead uses 5000 meters when the radius is
            // missing or not positive (50000 with rankby=distance), and it still filters by the
            // radius it is given.
            double radius = double.TryParse(query["radius"], NumberStyles.Float, CultureInfo.InvariantCulture, out var r) && r > 0
                ? Math.Min(r, 50000)
                : query["rankby"] == "distance" ? 50000 : 5000;
            string type = query["type"];
            string keyword = Norm(Text(query, "keyword"));

            // The 20 nearest matches are returned with no next_page_token, so no further page can
            // be requested, unlike Google, which pages through more results.
            var found = places
                .Where(p => string.IsNullOrEmpty(type) || p.Types.Contains(type))
                .Where(p => string.IsNullOrEmpty(keyword) || Norm(p.Name).Contains(keyword))
                .Select(p => (Place: p, Distance: Distance(origin.Lat, origin.Lng, p.Lat, p.Lng)))
                .Where(x => x.Distance <= radius)
                .OrderBy(x => x.Distance)
                .Take(20)
                .Select(x => PlaceJson(x.Place))
                .ToList();

            return new JObject
            {
                ["html_attributions"] = new JArray(),
                ["results"] = new JArray(found),
                ["status"] = found.Count == 0 ? "ZERO_RESULTS" : "OK"
            };
        }

        private static JObject Details(IQueryCollection query, List<Place> places)
        {
            string id = query["place_id"];
            if (string.IsNullOrEmpty(id))
            {
                return new JObject { ["status"] = "INVALID_REQUEST", ["error_message"] = "Missing the 'place_id' parameter." };
            }

            var place = places.FirstOrDefault(p => p.Id == id);
            return place == null
                ? new JObject { ["status"] = "NOT_FOUND" }
                : new JObject { ["html_attributions"] = new JArray(), ["result"] = PlaceJson(place), ["status"] = "OK" };
        }

        private static JObject Directions(IQueryCollection query, List<Place> places)
        {
            string originText = Text(query, "origin"), destinationText = Text(query, "destination");
            if (string.IsNullOrWhiteSpace(originText) || string.IsNullOrWhiteSpace(destinationText))
            {
                return new JObject { ["status"] = "INVALID_REQUEST", ["error_message"] = "origin and destination are required.", ["routes"] = new JArray() };
            }

            var from = Resolve(originText, places);
            var to = Resolve(destinationText, places);
            if (from == null || to == null)
            {
                return new JObject { ["status"] = "NOT_FOUND", ["geocoded_waypoints"] = new JArray(), ["routes"] = new JArray() };
            }

            // Unlike Google, which follows roads, the route is a straight line in latitude and
            // longitude cut into equal steps, one per started 10 km and between one and six in
            // all, each timed at 13.4 m/s; for example, 25 km gives Ceiling(2.5) = 3 steps. The
            // travel mode is always DRIVING, whatever the request asks for.
            double total = Distance(from.Lat, from.Lng, to.Lat, to.Lng);
            int count = Math.Max(1, Math.Min(6, (int)Math.Ceiling(total / 10000)));
            var steps = new JArray();
            var points = new List<(double, double)> { (from.Lat, from.Lng) };
            int meters = 0, seconds = 0;
            for (int i = 0; i < count; i++)
            {
                double lat1 = from.Lat + (to.Lat - from.Lat) * i / count, lng1 = from.Lng + (to.Lng - from.Lng) * i / count;
                double lat2 = from.Lat + (to.Lat - from.Lat) * (i + 1) / count, lng2 = from.Lng + (to.Lng - from.Lng) * (i + 1) / count;
                int stepMeters = Math.Max(1, (int)Math.Round(Distance(lat1, lng1, lat2, lng2)));
                int stepSeconds = (int)Math.Round(stepMeters / 13.4);
                meters += stepMeters;
                seconds += stepSeconds;
                points.Add((lat2, lng2));
                steps.Add(new JObject
                {
                    ["distance"] = Distance(stepMeters),
                    ["duration"] = Duration(stepSeconds),
                    ["start_location"] = LatLng(lat1, lng1),
                    ["end_location"] = LatLng(lat2, lng2),
                    ["html_instructions"] = i == 0 ? $"Head toward <b>{WebUtility.HtmlEncode(to.Name)}</b>" : "Continue straight",
                    ["polyline"] = new JObject { ["points"] = Polyline.Encode(new[] { (lat1, lng1), (lat2, lng2) }) },
                    ["travel_mode"] = "DRIVING"
                });
            }

            return new JObject
            {
                ["geocoded_waypoints"] = new JArray(
                    new JObject { ["geocoder_status"] = "OK", ["place_id"] = from.Id },
                    new JObject { ["geocoder_status"] = "OK", ["place_id"] = to.Id }),
                ["routes"] = new JArray(new JObject
                {
                    ["summary"] = $"{from.Name} to {to.Name}",
                    ["start_address"] = from.Address,
                    ["end_address"] = to.Address,
                    ["overview_polyline"] = new JObject { ["points"] = Polyline.Encode(points) },
                    ["legs"] = new JArray(new JObject
                    {
                        ["distance"] = Distance(meters),
                        ["duration"] = Duration(seconds),
                        ["start_address"] = from.Address,
                        ["end_address"] = to.Address,
                        ["start_location"] = LatLng(from.Lat, from.Lng),
                        ["end_location"] = LatLng(to.Lat, to.Lng),
                        ["steps"] = steps
                    })
                }),
                ["status"] = "OK"
            };
        }

        /// <summary>
        /// The distance text is always in miles with one decimal, so 1609 m gives "1.0 mi", whereas
        /// Google chooses the units by region or by the units parameter.
        /// </summary>
        private static JObject Distance(int meters) => new JObject
        {
            ["text"] = (meters / 1609.344).ToString("0.0", CultureInfo.InvariantCulture) + " mi",
            ["value"] = meters
        };

        /// <summary>
        /// The duration text is always whole minutes, so 30 s gives "1 mins" and 7200 s gives "120
        /// mins", where Google writes "1 min" and "2 hours".
        /// </summary>
        private static JObject Duration(int seconds) => new JObject
        {
            ["text"] = Math.Max(1, (int)Math.Round(seconds / 60.0)) + " mins",
            ["value"] = seconds
        };

        public static double Distance(double lat1, double lng1, double lat2, double lng2)
        {
            double dLat = (lat2 - lat1) * Math.PI / 180, dLng = (lng2 - lng1) * Math.PI / 180;
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
                       Math.Cos(lat1 * Math.PI / 180) * Math.Cos(lat2 * Math.PI / 180) * Math.Sin(dLng / 2) * Math.Sin(dLng / 2);
            return 2 * EarthRadius * Math.Asin(Math.Min(1, Math.Sqrt(a)));
        }
    }

    /// <summary>Google's encoded polyline format.</summary>
    public static class Polyline
    {
        public static string Encode(IEnumerable<(double Lat, double Lng)> points)
        {
            var sb = new StringBuilder();
            long lastLat = 0, lastLng = 0;
            foreach (var (lat, lng) in points)
            {
                long la = (long)Math.Round(lat * 1e5), lo = (long)Math.Round(lng * 1e5);
                Append(sb, la - lastLat);
                Append(sb, lo - lastLng);
                lastLat = la;
                lastLng = lo;
            }

            return sb.ToString();
        }

        private static void Append(StringBuilder sb, long value)
        {
            long v = value < 0 ? ~(value << 1) : value << 1;
            while (v >= 0x20)
            {
                sb.Append((char)((0x20 | (v & 0x1f)) + 63));
                v >>= 5;
            }

            sb.Append((char)(v + 63));
        }
    }
}
