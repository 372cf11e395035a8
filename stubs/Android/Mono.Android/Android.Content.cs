// Stand-in for Android.Content (+ .PM, .Res), Android.Database and Android.Provider of Mono.Android (not served
// here). Contexts share one phone: its content providers keep their rows in memory (the calendar provider starts
// with one calendar, the contacts provider with a few people; a pick from them is a dialog), assets come from
// PhoneState.AssetsDirectory, and intents the phone would hand to another app (web pages, the dialler, e-mail,
// files, share sheets) are shown on Phone.PhoneScreen.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Android.Content.PM;
using Android.Content.Res;
using Android.Database;
using Android.OS;
using Android.Runtime;
using Phone;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string LayoutInflaterService = "layout_inflater";
        public const string InputMethodService = "input_method";
        public const string NotificationService = "notification";

        protected Context()
        {
            AppPackage.Seen(GetType());
        }

        public virtual ContentResolver ContentResolver => ContentResolver.Phone;

        public virtual Resources Resources => Resources.App;

        public virtual AssetManager Assets => AssetManager.App;

        public virtual string PackageName => AppPackage.PackageName;

        public virtual PackageManager PackageManager => PackageManager.Phone;

        /// <summary>
        /// Only these three names give a service; any other name gives null here, where Android
        /// returns the matching system service.
        /// </summary>
        public virtual Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case LayoutInflaterService:
                    return new Android.Views.LayoutInflater(this);
                case InputMethodService:
                    return Android.Views.InputMethods.InputMethodManager.Phone;
                case NotificationService:
                    return Android.App.NotificationManager.Phone;
                default:
                    return null;
            }
        }

        /// <summary>
        /// No NewTask check is made here; recent Android versions throw when a non-activity context
        /// starts an activity without that flag.
        /// </summary>
        public virtual void StartActivity(Intent intent) => PhoneIntents.Start(intent);
    }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x00000001,
        SingleTop = 0x20000000,
        NewTask = 0x10000000,
        ClearTop = 0x04000000,
    }

    public sealed class ComponentName : Java.Lang.Object
    {
        public ComponentName(string pkg, string cls)
        {
            PackageName = pkg;
            ClassName = cls;
        }

        public ComponentName(Context pkg, Type cls)
            : this(pkg?.PackageName ?? AppPackage.PackageName, cls.FullName)
        {
        }

        public string PackageName { get; }

        public string ClassName { get; }

        public override string ToString() => $"{PackageName}/{ClassName}";
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionDial = "android.intent.action.DIAL";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionSendMultiple = "android.intent.action.SEND_MULTIPLE";
        public const string ActionSendto = "android.intent.action.SENDTO";
        public const string ActionPick = "android.intent.action.PICK";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraCc = "android.intent.extra.CC";
        public const string ExtraBcc = "android.intent.extra.BCC";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        Bundle extras;
        Intent chooserTarget;

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public Intent(Context packageContext, Type type)
        {
            Component = new ComponentName(packageContext, type);
        }

        public string Action { get; set; }

        public Android.Net.Uri Data { get; set; }

        public string DataString => Data?.ToString();

        public string Type { get; set; }

        public ComponentName Component { get; set; }

        public ActivityFlags Flags { get; set; }

        // A copy, as on Android; null when there are none.
        public Bundle Extras => extras == null ? null : new Bundle(extras);

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent SetType(string type)
        {
            Type = type;
            return this;
        }

        public Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            return this;
        }

        public Intent SetDataAndType(Android.Net.Uri data, string type)
        {
            Data = data;
            Type = type;
            return this;
        }

        public Intent PutExtras(Bundle bundle)
        {
            (extras ??= new Bundle()).PutAll(bundle);
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            (extras ??= new Bundle()).PutString(name, value);
            return this;
        }

        public Intent PutExtra(string name, bool value)
        {
            (extras ??= new Bundle()).PutBoolean(name, value);
            return this;
        }

        public Intent PutExtra(string name, string[] value)
        {
            (extras ??= new Bundle()).PutStringArray(name, value);
            return this;
        }

        public Intent PutParcelableArrayListExtra(string name, IList<IParcelable> value)
        {
            (extras ??= new Bundle()).PutParcelableArrayList(name, value);
            return this;
        }

        /// <summary>
        /// The target is kept in a field, not in the EXTRA_INTENT extra, so it does not appear in
        /// the chooser's Extras, unlike on Android.
        /// </summary>
        public static Intent CreateChooser(Intent target, string title)
        {
            var chooser = new Intent(ActionChooser) { chooserTarget = target };
            chooser.PutExtra(ExtraTitle, title);
            return chooser;
        }

        internal Intent ChooserTarget => chooserTarget;

        // Which of the phone's handlers would take this intent; null when none would.
        public ComponentName ResolveActivity(PackageManager pm)
        {
            if (Component != null)
                return Component;
            var kind = PhoneIntents.KindOf(this);
            return kind == null ? null : new ComponentName("phone", kind);
        }

        public override string ToString() =>
            $"Intent {{ act={Action} dat={Data} typ={Type} cmp={Component} {extras} }}";
    }

    public class ActivityNotFoundException : Exception
    {
        public ActivityNotFoundException(string message)
            : base(message)
        {
        }
    }

    // Where the phone sends an intent: another app is the phone's screen.
    internal static class PhoneIntents
    {
        internal static string KindOf(Intent intent)
        {
            var scheme = intent.Data?.Scheme?.ToLowerInvariant();
            switch (intent.Action)
            {
                case Intent.ActionView:
                    switch (scheme)
                    {
                        case "http":
                        case "https":
                        case "geo":
                        case "market":
                            return "url";
                        case "tel":
                            return "dial";
                        case "mailto":
                            return "email";
                        case "file":
                        case "content":
                            return "file";
                        case null:
                            return intent.Type != null ? "file" : null;
                        default:
                            return null;
                    }
                case Intent.ActionDial:
                    return scheme == null || scheme == "tel" ? "dial" : null;
                case Intent.ActionSendto:
                    return scheme == "mailto" ? "email" : scheme == "smsto" || scheme == "sms" ? "share" : null;
                case Intent.ActionSend:
                case Intent.ActionSendMultiple:
                    return intent.Type == "message/rfc822" || intent.Extras?.ContainsKey(Intent.ExtraEmail) == true ? "email" : "share";
                default:
                    return null;
            }
        }

        // An activity started for its result: the phone's contacts app lists the rows behind the URI to pick from
        // (a dialog the user answers); the pick, or Back, comes back to the activity on the main thread.
        internal static void StartForResult(Android.App.Activity activity, Intent intent, int requestCode)
        {
            if (intent?.Action != Intent.ActionPick || intent.Data?.ToString().StartsWith("content://" + ContentProviders.Contacts + "/") != true)
            {
                Start(intent);
                return;
            }
            var rows = ContentProviders.Picks(intent.Data);
            var names = rows.Select(r => r.Name).ToList();
            var message = string.Join("\n", rows.Select(r => r.Name + ": " + r.Detail));
            Dialogs.Show("contacts", "Choose a contact", message, names).ContinueWith(answer => MainQueue.Post(() =>
            {
                var picked = rows.FirstOrDefault(r => r.Name == answer.Result);
                if (picked.Uri == null)
                    activity.PerformActivityResult(requestCode, Android.App.Result.Canceled, null);
                else
                    activity.PerformActivityResult(requestCode, Android.App.Result.Ok, new Intent().SetData(picked.Uri));
            }));
        }

        internal static void Start(Intent intent)
        {
            if (intent == null)
                throw new ArgumentNullException(nameof(intent));
            if (intent.Action == Intent.ActionChooser && intent.ChooserTarget != null)
                intent = intent.ChooserTarget;
            if (intent.Component != null)
            {
                PhoneScreen.Show("log", $"start activity {intent.Component} {intent.Extras}");
                return;
            }
            var kind = KindOf(intent);
            if (kind == null)
                throw new ActivityNotFoundException("No Activity found to handle " + intent);
            PhoneScreen.Show(kind, Describe(kind, intent));
        }

        static string Describe(string kind, Intent intent)
        {
            var extras = intent.Extras;
            switch (kind)
            {
                case "dial":
                    return intent.Data?.SchemeSpecificPart ?? "";
                case "email":
                    var to = extras?.Get(Intent.ExtraEmail) as string[] ?? new string[0];
                    if (intent.Data?.Scheme == "mailto" && !string.IsNullOrEmpty(intent.Data.SchemeSpecificPart))
                        to = to.Concat(new[] { intent.Data.SchemeSpecificPart }).ToArray();
                    var lines = new List<string> { "to: " + string.Join(", ", to) };
                    if (extras?.Get(Intent.ExtraCc) is string[] cc && cc.Length > 0)
                        lines.Add("cc: " + string.Join(", ", cc));
                    if (extras?.Get(Intent.ExtraBcc) is string[] bcc && bcc.Length > 0)
                        lines.Add("bcc: " + string.Join(", ", bcc));
                    lines.Add("subject: " + extras?.GetString(Intent.ExtraSubject));
                    if (!string.IsNullOrEmpty(extras?.GetString(Intent.ExtraText)))
                        lines.Add("text: " + extras.GetString(Intent.ExtraText));
                    var files = Attachments(extras);
                    if (files.Count > 0)
                        lines.Add("attachments: " + string.Join(", ", files));
                    return string.Join(" | ", lines);
                case "file":
                    return (AndroidX.Core.Content.FileProvider.PathOf(intent.Data) ?? intent.DataString) + (intent.Type != null ? " (" + intent.Type + ")" : "");
                case "share":
                    return extras?.GetString(Intent.ExtraText) ?? string.Join(", ", Attachments(extras));
                default:
                    return intent.DataString;
            }
        }

        static List<string> Attachments(Bundle extras) =>
            (extras?.Get(Intent.ExtraStream) as IList<IParcelable> ?? new IParcelable[0])
                .OfType<Android.Net.Uri>()
                .Select(u => AndroidX.Core.Content.FileProvider.PathOf(u) ?? u.ToString())
                .ToList();
    }

    public sealed class ContentValues : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public void Put(string key, string value) => Values[key] = value;

        public void Put(string key, int value) => Values[key] = value;

        public void Put(string key, long value) => Values[key] = value;

        public void Put(string key, bool value) => Values[key] = value;

        public void Put(string key, double value) => Values[key] = value;

        public int Size() => Values.Count;

        public bool ContainsKey(string key) => Values.ContainsKey(key);
    }

    public class ContentResolver : Java.Lang.Object
    {
        internal static readonly ContentResolver Phone = new ContentResolver();

        internal ContentResolver()
        {
        }

        /// <summary>
        /// Any content authority is accepted here and its table is created on first use; Android
        /// throws for an authority that no provider serves.
        /// </summary>
        public Android.Net.Uri Insert(Android.Net.Uri url, ContentValues values) => ContentProviders.Insert(url, values);

        /// <summary>
        /// Selections must be equality terms joined by AND; anything else throws ArgumentException.
        /// A sort uses one column compared as ordinal text, so 10 comes before 9. A null projection
        /// gives only the columns found in the matching rows, and no columns when nothing matches.
        /// Android's providers run full SQL.
        /// </summary>
        public ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder) =>
            ContentProviders.Query(uri, projection, selection, selectionArgs, sortOrder);

        /// <summary>
        /// Deletion follows the same restricted selection rules as Query, unlike Android's SQL
        /// WHERE clauses.
        /// </summary>
        public int Delete(Android.Net.Uri url, string where, string[] selectionArgs) => ContentProviders.Delete(url, where, selectionArgs);
    }

    // The phone's content providers: one in-memory table per "authority/table", rows keyed by _id.
    internal static class ContentProviders
    {
        internal const string Calendar = "com.android.calendar";
        internal const string Contacts = "com.android.contacts";

        sealed class Table
        {
            public readonly List<Dictionary<string, object>> Rows = new List<Dictionary<string, object>>();
            public long NextId = 1;
        }

        static readonly Dictionary<string, Table> tables = new Dictionary<string, Table>();

        static ContentProviders()
        {
            // The phone has one calendar of its own, as a new phone does.
            var calendars = TableOf(Calendar, "calendars");
            calendars.Rows.Add(new Dictionary<string, object>
            {
                ["_id"] = calendars.NextId++,
                ["account_name"] = "Phone",
                ["account_type"] = "LOCAL",
                ["ownerAccount"] = "Phone",
                ["calendar_displayName"] = "Phone",
                ["calendar_timezone"] = TimeZoneInfo.Local.Id,
                ["calendar_access_level"] = 700L,
                ["visible"] = 1L,
            });
            // …and a few people in its address book, each with an e-mail address.
            var data = TableOf(Contacts, "data");
            foreach (var (name, email) in new[] { ("Sam Rivera", "sam.rivera@example.com"), ("Jordan Lee", "jordan.lee@example.com"), ("Casey Brooks", "casey.brooks@example.org") })
                data.Rows.Add(new Dictionary<string, object>
                {
                    ["_id"] = data.NextId++,
                    ["display_name"] = name,
                    ["mimetype"] = "vnd.android.cursor.item/email_v2",
                    ["data1"] = email,
                });
        }

        // The rows a picker shows for a URI: each with its name, its detail (the e-mail address) and its own URI.
        internal static List<(string Name, string Detail, Android.Net.Uri Uri)> Picks(Android.Net.Uri uri)
        {
            var (authority, name, _) = Parse(uri);
            lock (tables)
                return TableOf(authority, name).Rows
                    .Select(r => (Text(r["display_name"]), Text(r["data1"]), Android.Net.Uri.Parse($"content://{authority}/{name}/{Text(r["_id"])}")))
                    .ToList();
        }

        static Table TableOf(string authority, string name)
        {
            var key = authority + "/" + name;
            if (!tables.TryGetValue(key, out var table))
                tables[key] = table = new Table();
            return table;
        }

        static (string authority, string table, long? id) Parse(Android.Net.Uri uri)
        {
            if (uri == null)
                throw new ArgumentNullException(nameof(uri));
            var parts = uri.ToString().Split("://", 2);
            if (parts.Length != 2 || parts[0] != "content")
                throw new ArgumentException("Unknown URL " + uri);
            var segments = parts[1].Split('?')[0].Split('/', StringSplitOptions.RemoveEmptyEntries);
            if (segments.Length < 2)
                throw new ArgumentException("Unknown URL " + uri);
            long? id = segments.Length > 2 && long.TryParse(segments[2], out var n) ? n : (long?)null;
            return (segments[0], segments[1], id);
        }

        internal static string Text(object value) => value is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : value?.ToString();

        internal static Android.Net.Uri Insert(Android.Net.Uri url, ContentValues values)
        {
            var (authority, name, _) = Parse(url);
            lock (tables)
            {
                var table = TableOf(authority, name);
                var row = new Dictionary<string, object>();
                foreach (var pair in values.Values)
                    row[pair.Key] = pair.Value is bool b ? (b ? 1L : 0L) : pair.Value is int i ? (long)i : pair.Value;
                var id = table.NextId++;
                row["_id"] = id;
                table.Rows.Add(row);
                return Android.Net.Uri.Parse($"content://{authority}/{name}/{id}");
            }
        }

        internal static int Delete(Android.Net.Uri url, string where, string[] args)
        {
            var (authority, name, id) = Parse(url);
            lock (tables)
            {
                var table = TableOf(authority, name);
                var gone = table.Rows.Where(r => Matches(authority, name, r, id, where, args)).ToList();
                foreach (var row in gone)
                    table.Rows.Remove(row);
                return gone.Count;
            }
        }

        internal static ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] args, string sortOrder)
        {
            var (authority, name, id) = Parse(uri);
            lock (tables)
            {
                var rows = TableOf(authority, name).Rows.Where(r => Matches(authority, name, r, id, selection, args)).ToList();
                var columns = projection ?? rows.SelectMany(r => r.Keys).Distinct().ToArray();
                if (!string.IsNullOrWhiteSpace(sortOrder))
                {
                    var order = sortOrder.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    var ordered = rows.OrderBy(r => Column(authority, name, r, order[0]), Comparer<object>.Create(CompareValues));
                    rows = (order.Length > 1 && order[1].Equals("DESC", StringComparison.OrdinalIgnoreCase) ? ordered.Reverse() : ordered).ToList();
                }
                var data = rows.Select(r => columns.Select(c => Column(authority, name, r, c)).ToArray()).ToList();
                return new RowCursor(columns, data);
            }
        }

        static int CompareValues(object a, object b) => string.CompareOrdinal(Text(a), Text(b));

        // Events show their calendar's columns too (Android's events view is joined with the calendars).
        static object Column(string authority, string name, Dictionary<string, object> row, string column)
        {
            if (row.TryGetValue(column, out var value))
                return value;
            if (authority == Calendar && name == "events" && row.TryGetValue("calendar_id", out var calendarId))
            {
                var calendar = TableOf(Calendar, "calendars").Rows.FirstOrDefault(c => Text(c["_id"]) == Text(calendarId));
                if (calendar != null && calendar.TryGetValue(column, out value))
                    return value;
            }
            return null;
        }

        // Selections of the form "a = ? AND b = 'x'".
        static bool Matches(string authority, string name, Dictionary<string, object> row, long? id, string selection, string[] args)
        {
            if (id.HasValue && Text(row["_id"]) != id.Value.ToString(CultureInfo.InvariantCulture))
                return false;
            if (string.IsNullOrWhiteSpace(selection))
                return true;
            var next = 0;
            foreach (var term in System.Text.RegularExpressions.Regex.Split(selection, @"\s+AND\s+", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
            {
                var sides = term.Split('=', 2);
                if (sides.Length != 2)
                    throw new ArgumentException("Unsupported selection " + selection);
                var wanted = sides[1].Trim();
                wanted = wanted == "?" ? args[next++] : wanted.Trim('\'');
                if (Text(Column(authority, name, row, sides[0].Trim())) != wanted)
                    return false;
            }
            return true;
        }

        sealed class RowCursor : Java.Lang.Object, ICursor
        {
            readonly string[] columns;
            readonly List<object[]> rows;
            int position = -1;

            public RowCursor(string[] columns, List<object[]> rows)
            {
                this.columns = columns;
                this.rows = rows;
            }

            public int Count => rows.Count;

            public int Position => position;

            public bool MoveToFirst() => MoveToPosition(0);

            public bool MoveToNext() => MoveToPosition(position + 1);

            public bool MoveToPosition(int index)
            {
                position = Math.Max(-1, Math.Min(index, rows.Count));
                return position >= 0 && position < rows.Count;
            }

            public int GetColumnIndex(string columnName) => Array.IndexOf(columns, columnName);

            object Value(int column)
            {
                // Reading outside the rows throws InvalidOperationException here; Android's
                // cursors throw CursorIndexOutOfBoundsException.
                if (position < 0 || position >= rows.Count)
                    throw new InvalidOperationException($"Index {position} requested, with a size of {rows.Count}");
                return rows[position][column];
            }

            public string GetString(int columnIndex) => Text(Value(columnIndex));

            public int GetInt(int columnIndex) => Convert.ToInt32(Value(columnIndex) ?? 0, CultureInfo.InvariantCulture);

            public long GetLong(int columnIndex) => Convert.ToInt64(Value(columnIndex) ?? 0, CultureInfo.InvariantCulture);

            public bool IsNull(int columnIndex) => Value(columnIndex) == null;

            public void Close() => Dispose();
        }
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1,
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x0080,
        ScreenSize = 0x0400,
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }

    // The phone's apps: this app and the handlers behind Phone.PhoneScreen; nothing else is installed.
    public class PackageManager : Java.Lang.Object
    {
        internal static readonly PackageManager Phone = new PackageManager();

        internal PackageManager()
        {
        }

        /// <summary>
        /// Any other package gives null, as if it were not installed. The intent carries no
        /// launcher category and no NewTask flag, both of which Android's carries, and its
        /// component names no real activity.
        /// </summary>
        public Intent GetLaunchIntentForPackage(string packageName)
        {
            if (packageName != AppPackage.PackageName)
                return null;
            return new Intent(Intent.ActionMain) { Component = new ComponentName(packageName, "launcher") };
        }

        public class NameNotFoundException : Exception
        {
            public NameNotFoundException()
            {
            }

            public NameNotFoundException(string name)
                : base(name)
            {
            }
        }
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources App = new Resources();

        internal Resources()
        {
        }

        public Android.Util.DisplayMetrics DisplayMetrics => Android.Util.DisplayMetrics.Phone;

        // Looks the name up in the app's generated Resource class; 0 when there is no such resource.
        public int GetIdentifier(string name, string defType, string defPackage)
        {
            if (string.IsNullOrEmpty(name))
                return 0;
            var package = defPackage;
            var colon = name.IndexOf(':');
            if (colon >= 0)
            {
                package = name.Substring(0, colon);
                name = name.Substring(colon + 1);
            }
            var slash = name.IndexOf('/');
            if (slash >= 0)
            {
                defType = name.Substring(0, slash);
                name = name.Substring(slash + 1);
            }
            if (package == "android")
                return platform.TryGetValue(defType + "/" + name, out var entry) ? entry.Id : 0;
            if (!string.IsNullOrEmpty(package) && package != AppPackage.PackageName)
                return 0;
            return AppPackage.GetId(defType, name);
        }

        // The platform's own resources that apps look up by name: the phone's bars (24dp status bar, 48dp on-screen navigation bar).
        static readonly Dictionary<string, (int Id, object Value)> platform = new Dictionary<string, (int, object)>
        {
            ["dimen/status_bar_height"] = (0x01050008, 72),
            ["dimen/navigation_bar_height"] = (0x01050009, 144),
            ["bool/config_showNavigationBar"] = (0x01110046, true),
        };

        object PlatformValue(int id) =>
            platform.Values.FirstOrDefault(e => e.Id == id).Value
            ?? throw new NotFoundException("Resource ID #0x" + id.ToString("x"));

        /// <summary>
        /// Only ids from the platform table can be read. An id of the app's own resources, even one
        /// that GetIdentifier gave, throws NotFoundException here.
        /// </summary>
        public int GetDimensionPixelSize(int id) => PlatformValue(id) is int pixels ? pixels : throw new NotFoundException("Resource ID #0x" + id.ToString("x") + " is not a dimension");

        public bool GetBoolean(int id) => PlatformValue(id) is bool value ? value : throw new NotFoundException("Resource ID #0x" + id.ToString("x") + " is not a boolean");

        public class NotFoundException : Exception
        {
            public NotFoundException(string message)
                : base(message)
            {
            }
        }
    }

    // The app's assets: the files under PhoneState.AssetsDirectory (by default Assets/ beside the app).
    public sealed class AssetManager : Java.Lang.Object
    {
        internal static readonly AssetManager App = new AssetManager();

        AssetManager()
        {
        }

        static string Folder => PhoneState.AssetsDirectory ?? Path.Combine(AppPackage.Directory, "Assets");

        public Stream Open(string fileName)
        {
            var path = Path.Combine(Folder, fileName);
            if (!File.Exists(path))
                throw new FileNotFoundException(fileName, fileName);
            return File.OpenRead(path);
        }

        public string[] List(string path)
        {
            var folder = Path.Combine(Folder, path ?? "");
            return Directory.Exists(folder)
                ? Directory.EnumerateFileSystemEntries(folder).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray()
                : new string[0];
        }
    }

    public sealed class ColorStateList : Java.Lang.Object
    {
        ColorStateList(int color)
        {
            DefaultColor = color;
        }

        public int DefaultColor { get; }

        public static ColorStateList ValueOf(Android.Graphics.Color color) => new ColorStateList(color.ToArgb());
    }
}

namespace Android.Database
{
    public interface ICursor : IDisposable
    {
        int Count { get; }

        int Position { get; }

        bool MoveToFirst();

        bool MoveToNext();

        bool MoveToPosition(int position);

        int GetColumnIndex(string columnName);

        string GetString(int columnIndex);

        int GetInt(int columnIndex);

        long GetLong(int columnIndex);

        bool IsNull(int columnIndex);

        void Close();
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";

            static readonly object gate = new object();

            // ANDROID_ID: a 64-bit hex number made once per phone and kept in its data folder.
            public static string GetString(Android.Content.ContentResolver resolver, string name)
            {
                if (name != AndroidId)
                    return null;
                lock (gate)
                {
                    var file = Path.Combine(PhoneState.AppDataDirectory, ".android_id");
                    if (File.Exists(file))
                        return File.ReadAllText(file).Trim();
                    var bytes = new byte[8];
                    System.Security.Cryptography.RandomNumberGenerator.Fill(bytes);
                    var id = Convert.ToHexString(bytes).ToLowerInvariant();
                    File.WriteAllText(file, id);
                    return id;
                }
            }
        }
    }

    public static class ContactsContract
    {
        public static class CommonDataKinds
        {
            public static class Email
            {
                public const string Address = "data1";

                /// <summary>
                /// The trailing emails segment is read here as a row id that does not parse, so
                /// queries on this URI see the whole data table; Android gives only e-mail rows.
                /// </summary>
                public static Android.Net.Uri ContentUri => Android.Net.Uri.Parse("content://com.android.contacts/data/emails");
            }
        }
    }

    public static class CalendarContract
    {
        public static class Calendars
        {
            public static Android.Net.Uri ContentUri => Android.Net.Uri.Parse("content://com.android.calendar/calendars");

            public static class InterfaceConsts
            {
                public const string Id = "_id";
                public const string OwnerAccount = "ownerAccount";
                public const string CalendarTimeZone = "calendar_timezone";
            }
        }

        public static class Events
        {
            public static Android.Net.Uri ContentUri => Android.Net.Uri.Parse("content://com.android.calendar/events");
        }
    }
}
