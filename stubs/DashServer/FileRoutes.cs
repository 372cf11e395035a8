// Stand-in for the Dash backend: the non-API addresses the app opens (phrase audio, images, attachments, web pages, calendar feeds, SSO).
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace DashServer
{
    public static class FileRoutes
    {
        private const string HtmlType = "text/html; charset=utf-8";

        public static void Map(WebApplication app, DataStore store)
        {
            app.MapGet("/phrases/{**path}", (HttpContext c) => Send(c, Phrase(c.Request.RouteValues["path"]?.ToString())));
            app.MapGet("/content/{name}", (HttpContext c) => Send(c, Content(c.Request.RouteValues["name"]?.ToString())));
            app.MapGet("/web/{**path}", (HttpContext c) => Send(c, Reply.Text(200, Documents.Html(
                "Dash stand-in page: " + c.Request.RouteValues["path"],
                "The app opened " + c.Request.Path + c.Request.QueryString + ".",
                "This page stands in for a partner or company web site."), HtmlType)));
            app.MapGet("/privacy", (HttpContext c) => Send(c, Reply.Text(200, Documents.Html("Privacy policy",
                "Dash keeps your trips, alerts and settings to show them to you and to the people you share them with.",
                "You can delete your shares, alerts and calendar subscriptions in the app at any time."), HtmlType)));
            app.MapGet("/twitter", (HttpContext c) => Send(c, Reply.Text(200, Documents.Html("Travel news feed",
                "Stand-in for the company's Twitter feed."), HtmlType)));
            app.MapGet("/data/terms", (HttpContext c) => Send(c, Reply.Text(200, Documents.Html("How we use your data",
                $"Event {c.Request.Query["event"]}: we record that you accepted these terms, with your name, e-mail and record locator.",
                "Your travel company uses these data only to serve your trips."), HtmlType)));
            app.MapGet("/sso/{tool}", (HttpContext c) => Send(c, SingleSignOn(c, store)));
            app.MapGet("/calendar/{file}", (HttpContext c) => Send(c, Calendar(store, c.Request.RouteValues["file"]?.ToString())));
        }

        private static Task Send(HttpContext context, Reply reply) =>
            reply.WriteAsync(context, $"{context.Request.Scheme}://{context.Request.Host}/");

        private static Reply Phrase(string path)
        {
            if (string.IsNullOrEmpty(path) || !path.EndsWith(".wav", StringComparison.OrdinalIgnoreCase) || path.Contains(".."))
            {
                return Reply.Message(404, "No such phrase recording.");
            }

            return Reply.File(Documents.Wav(path.ToLowerInvariant()), "audio/wav");
        }

        private static Reply Content(string name)
        {
            string extension = Path.GetExtension(name ?? string.Empty).ToLowerInvariant();
            string title = Path.GetFileNameWithoutExtension(name ?? string.Empty);
            switch (extension)
            {
                case ".png":
                    return Reply.File(Documents.Png(title), "image/png");
                case ".pdf":
                    return Reply.File(Documents.Pdf(title.Replace('-', ' '), new[] { "Attachment served by the Dash stand-in server." }), "application/pdf");
                default:
                    return Reply.Message(404, $"No content {name}.");
            }
        }

        private static Reply SingleSignOn(HttpContext c, DataStore store)
        {
            UserAccount user;
            string apiKey = c.Request.Query["apiKey"], secret;
            lock (store.Sync)
            {
                user = store.FindByToken(c.Request.Headers[ApiCall.UserHeader]);
                store.ApiSecrets.TryGetValue(apiKey ?? string.Empty, out secret);
            }

            // The app's WebApi.CalculateApiSignature: Base64(SHA256(apiKey + secret + x-timestamp)).
            if (user == null || secret == null || c.Request.Query["sig"] != Convert.ToBase64String(
                    SHA256.HashData(Encoding.UTF8.GetBytes(apiKey + secret + c.Request.Headers["x-timestamp"]))))
            {
                return Reply.Text(401, Documents.Html("Sign-in failed", "The page needs the app's x-user-id header and a signed apiKey."), HtmlType);
            }

            return Reply.Text(200, Documents.Html($"{c.Request.RouteValues["tool"]} for {user.FullName}",
                "You are signed in through the app.", $"Company: {user.Client.Name}"), HtmlType);
        }

        private static Reply Calendar(DataStore store, string file)
        {
            if (file == null || !file.EndsWith(".ics", StringComparison.OrdinalIgnoreCase) || !Guid.TryParse(Path.GetFileNameWithoutExtension(file), out var uid))
            {
                return Reply.Message(404, "No such calendar.");
            }

            lock (store.Sync)
            {
                var user = store.Users.FirstOrDefault(u => u.CalendarSubscriptions.Any(s => s.Uid == uid));
                return user == null
                    ? Reply.Message(404, "No such calendar.")
                    : Reply.Text(200, Documents.Calendar(user), "text/calendar; charset=utf-8");
            }
        }
    }
}
