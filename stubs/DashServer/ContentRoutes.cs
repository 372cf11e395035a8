// Stand-in for the Dash backend: tools, office locations, preferred hotels, news, privacy policy, feedback and invoices.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace DashServer
{
    public static class ContentRoutes
    {
        private static readonly string[] ToolTypes = { "Tool", "Default", "More" };
        public const int InvoicePageSize = 10;

        public static void Map(Routes r)
        {
            r.Api("GET", "/api/info/tools", Tools);
            r.Api("GET", "/api/location/office", call => Reply.Ok(call.User.Client.OfficeLocations.DeepClone()));
            r.Api("GET", "/api/location/hotel", call => Reply.Ok(call.User.Client.PreferredHotels.DeepClone()));
            r.Api("GET", "/api/news", call => Reply.Ok(call.User.Client.News.DeepClone()));
            r.Api("GET", "/api/info/privacy", call => Reply.Ok(new JObject { ["url"] = call.User.Client.PrivacyPolicyUrl }));
            r.Api("POST", "/api/feedback", Feedback);
            r.Api("GET", "/api/invoice", Invoices);
            r.Api("GET", "/api/invoice/{uid}", Invoice);
        }

        private static Reply Tools(ApiCall call)
        {
            string type = ToolTypes.FirstOrDefault(t => string.Equals(t, call.Query("type"), StringComparison.OrdinalIgnoreCase));
            if (type == null)
            {
                return Reply.Message(400, "type must be Tool, Default or More.");
            }

            var tools = call.User.Client.Tools.Properties()
                .FirstOrDefault(p => string.Equals(p.Name, type, StringComparison.OrdinalIgnoreCase))?.Value as JArray;
            return Reply.Ok(tools?.DeepClone() ?? new JArray());
        }

        private static Reply Feedback(ApiCall call)
        {
            string text = call.BodyString("feedback")?.Trim();
            if (string.IsNullOrEmpty(text))
            {
                return Reply.Message(400, "Please write your feedback first.");
            }

            call.User.Feedback.Add(text);
            return Reply.Message(200, "Thank you for your feedback.");
        }

        private static IEnumerable<JObject> SortedInvoices(UserAccount user) =>
            user.Invoices.OrderByDescending(i => (string)i["travelDate"], StringComparer.Ordinal);

        private static JObject InvoiceJson(UserAccount user, JObject invoice) => new JObject
        {
            ["uid"] = invoice["uid"],
            ["travelDate"] = invoice["travelDate"],
            ["emailDate"] = invoice["emailDate"],
            ["firstName"] = user.FirstName,
            ["lastName"] = user.LastName,
            ["cityList"] = invoice["cityList"],
            ["rollup"] = user.Client.Rollup,
            ["pnrLocator"] = invoice["pnrLocator"],
            ["hasHtml"] = invoice["hasHtml"] ?? false,
            ["fileNameForDisplay"] = invoice["fileNameForDisplay"]
        };

        private static Reply Invoices(ApiCall call)
        {
            int page = 0;
            if (call.Query("page") != null && (!int.TryParse(call.Query("page"), NumberStyles.None, CultureInfo.InvariantCulture, out page)))
            {
                return Reply.Message(400, "page must be a number from 0.");
            }

            var all = SortedInvoices(call.User).ToList();
            int last = (all.Count + InvoicePageSize - 1) / InvoicePageSize;
            return Reply.Ok(new JObject
            {
                ["total"] = all.Count,
                ["page"] = page,
                ["last"] = last,
                ["invoices"] = new JArray(all.Skip(page * InvoicePageSize).Take(InvoicePageSize).Select(i => InvoiceJson(call.User, i)))
            });
        }

        private static Reply Invoice(ApiCall call)
        {
            string uid = call.Route("uid");
            var invoice = call.User.Invoices.FirstOrDefault(i => Guid.TryParse((string)i["uid"], out var a) && Guid.TryParse(uid, out var b) && a == b);
            if (invoice == null)
            {
                return Reply.Message(404, $"No invoice {uid}.");
            }

            return Reply.File(Documents.InvoicePdf(call.User, invoice), "application/pdf", (string)invoice["fileNameForDisplay"]);
        }
    }
}
