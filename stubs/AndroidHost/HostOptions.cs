// Stand-in for the phone: what the host is started with (the app's data folder, and the intent that starts the
// activity: an app link, or the extras of a tapped push notification).
using System;
using System.IO;

namespace AndroidHost
{
    internal sealed class HostOptions
    {
        public const string Usage =
            "dotnet run --project stubs/AndroidHost -- [--data DIR] [--assets DIR] [--locale TAG] [--location LAT,LNG] [--link PATH?QUERY] [--push \"TITLE|BODY\"]\n" +
            "  --data DIR          the app's data folder (settings, database); kept between runs. Default: a new temp folder.\n" +
            "  --assets DIR        the app's assets (appSettings.json, platformSettings.json). Default: Dash.Droid's Assets.\n" +
            "  --locale TAG        the phone's language and region, e.g. de-DE. Default: en-US.\n" +
            "  --location LAT,LNG  where the phone is (what its GPS answers), e.g. 37.7879,-122.4075. Default: New York.\n" +
            "  --link PATH?QUERY   start from an app link, e.g. checkin?tripId=42 (intent extras data-scheme-url-path/-query).\n" +
            "  --push TITLE|BODY   start from a tapped push notification (extras PushNotificationBool/Title/Body).";

        public string DataDirectory { get; private set; }

        public string AssetsDirectory { get; private set; }

        public string Locale { get; private set; }

        public (double Latitude, double Longitude)? Location { get; private set; }

        public string LinkPath { get; private set; }

        public string LinkQuery { get; private set; }

        public string PushTitle { get; private set; }

        public string PushBody { get; private set; }

        public bool Help { get; private set; }

        public static HostOptions Parse(string[] args)
        {
            var options = new HostOptions();
            args = args ?? Array.Empty<string>();
            for (var i = 0; i < args.Length; i++)
            {
                string Value() => i + 1 < args.Length ? args[++i] : throw new ArgumentException(args[i] + " needs a value.\n" + Usage);
                switch (args[i])
                {
                    case "--data":
                        options.DataDirectory = Path.GetFullPath(Value());
                        break;
                    case "--assets":
                        options.AssetsDirectory = Path.GetFullPath(Value());
                        break;
                    case "--locale":
                        options.Locale = Value();
                        break;
                    case "--location":
                        var place = Value().Split(',');
                        if (place.Length != 2 || !double.TryParse(place[0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var latitude)
                            || !double.TryParse(place[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var longitude))
                            throw new ArgumentException("--location takes LAT,LNG, e.g. 37.7879,-122.4075.\n" + Usage);
                        options.Location = (latitude, longitude);
                        break;
                    case "--link":
                        (options.LinkPath, options.LinkQuery) = SplitLink(Value());
                        break;
                    case "--push":
                        var push = Value();
                        var bar = push.IndexOf('|');
                        options.PushTitle = bar < 0 ? push : push.Substring(0, bar);
                        options.PushBody = bar < 0 ? string.Empty : push.Substring(bar + 1);
                        break;
                    case "-h":
                    case "--help":
                        options.Help = true;
                        break;
                    default:
                        throw new ArgumentException("Unknown argument " + args[i] + ".\n" + Usage);
                }
            }
            // Without --data each run gets a new folder under the temp path, so the app starts
            // with no settings or database every time. On a real phone, an app's data folder stays
            // between launches.
            if (options.DataDirectory == null)
                options.DataDirectory = Path.Combine(Path.GetTempPath(), "dash-phone-" + Guid.NewGuid().ToString("N"));
            return options;
        }

        // "checkin?tripId=1" → ("checkin", "?tripId=1"), the way the app's own notifications put a link in an intent.
        public static (string Path, string Query) SplitLink(string link)
        {
            var mark = link.IndexOf('?');
            return mark < 0 ? (link, string.Empty) : (link.Substring(0, mark), link.Substring(mark));
        }
    }
}
