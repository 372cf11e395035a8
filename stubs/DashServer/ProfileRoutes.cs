// Stand-in for the Dash backend: membership numbers, vendors, and calendar subscriptions.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace DashServer
{
    public static class ProfileRoutes
    {
        private static readonly (string List, string Vendors, string Kind)[] MembershipKinds =
        {
            ("airlineMemberships", "airVendors", "airline"),
            ("hotelMemberships", "hotelVendors", "hotel"),
            ("carMemberships", "carVendors", "car rental")
        };

        public static void Map(Routes r)
        {
            r.Api("GET", "/api/profile", GetMemberships);
            r.Api("POST", "/api/profile", SaveMemberships);
            r.Api("GET", "/api/profile/vendors", call => Reply.Ok(call.User.Client.Vendors.DeepClone()));
            r.Api("GET", "/api/calendar/settings", call => Reply.Ok(new JObject
            {
                ["calendarSettings"] = new JArray(call.User.CalendarSubscriptions.Select(s => SubscriptionJson(call, s)))
            }));
            r.Api("POST", "/api/calendar/settings", AddSubscription);
            r.Api("DELETE", "/api/calendar/settings", DeleteSubscription);
        }

        private static Reply GetMemberships(ApiCall call)
        {
            var m = call.User.Memberships;
            if (m == null || MembershipKinds.All(k => !((m[k.List] as JArray)?.Any() ?? false)))
            {
                return Reply.Message(404, "You have no membership numbers.");
            }

            return Reply.Ok(m.DeepClone());
        }

        private static Reply SaveMemberships(ApiCall call)
        {
            var body = call.BodyObject;
            if (body == null)
            {
                return Reply.Message(400, "Send all membership numbers: {airlineMemberships, hotelMemberships, carMemberships}.");
            }

            var saved = new JObject();
            foreach (var kind in MembershipKinds)
            {
                var vendors = (call.User.Client.Vendors[kind.Vendors] as JArray ?? new JArray()).Select(v => (string)v["code"]).ToList();
                var list = new JArray();
                foreach (JObject item in body[kind.List] as JArray ?? new JArray())
                {
                    string vendor = (string)item["vendor"];
                    string number = ((string)item["memberNumber"])?.Trim();
                    if (!vendors.Contains(vendor, StringComparer.OrdinalIgnoreCase))
                    {
                        return Reply.Message(400, $"'{vendor}' is not one of the {kind.Kind} vendors.");
                    }

                    if (string.IsNullOrEmpty(number))
                    {
                        return Reply.Message(400, $"Enter the membership number for {vendor}.");
                    }

                    if (list.Any(x => string.Equals((string)x["vendor"], vendor, StringComparison.OrdinalIgnoreCase) && (string)x["memberNumber"] == number))
                    {
                        continue;
                    }

                    list.Add(new JObject { ["vendor"] = vendor, ["memberNumber"] = number });
                }

                saved[kind.List] = list;
            }

            call.User.Memberships = saved;
            return Reply.Message(200, "Your membership numbers have been saved.");
        }

        private static JObject SubscriptionJson(ApiCall call, CalendarSubscription s)
        {
            string path = $"calendar/{s.Uid:D}.ics";
            return new JObject
            {
                ["uid"] = s.Uid.ToString("D"),
                ["email"] = s.Email,
                ["linkExpirationUtc"] = RelativeDates.FormatUtc(s.Created.AddYears(1)),
                ["url"] = call.BaseUrl + path,
                ["webcalUrl"] = "webcal://" + call.Http.Request.Host + "/" + path
            };
        }

        private static Reply AddSubscription(ApiCall call)
        {
            string email = call.BodyString("email")?.Trim();
            if (!AccountRoutes.IsEmail(email))
            {
                return Reply.Message(400, "Enter the e-mail address of the calendar.");
            }

            if (call.User.CalendarSubscriptions.Any(s => string.Equals(s.Email, email, StringComparison.OrdinalIgnoreCase)))
            {
                return Reply.Message(409, $"{email} is already subscribed to your trips.");
            }

            var subscription = new CalendarSubscription { Uid = Guid.NewGuid(), Email = email, Created = call.Now };
            call.User.CalendarSubscriptions.Add(subscription);
            return Reply.With(201, SubscriptionJson(call, subscription));
        }

        private static Reply DeleteSubscription(ApiCall call)
        {
            if (!Guid.TryParse(call.Query("uid"), out var uid))
            {
                return Reply.Message(400, "uid must be a GUID.");
            }

            int removed = call.User.CalendarSubscriptions.RemoveAll(s => s.Uid == uid);
            return removed == 0
                ? Reply.Message(404, "No such calendar subscription.")
                : Reply.Message(200, string.Empty);
        }
    }
}
