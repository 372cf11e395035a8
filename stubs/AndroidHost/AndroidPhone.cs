// Stand-in for the phone: the handle the console (Program) and the tests use. Start runs Dash in a process of its own
// (AppProcess) as a phone does, so every start begins with the app's statics empty and only its data folder kept;
// the rest is what a user does: read the screen, tap, type, toggle, pick, answer, Back, and what the system does:
// push messages, app links, sleep and resume.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace AndroidHost
{
    public sealed class AndroidPhone
    {
        public const string InputHelp =
            "Input lines:\n" +
            "  tap TEXT              tap what shows TEXT: a button, a tappable label or image, a list row, a tab, a menu item,\n" +
            "                        the icon at an entry's end (tap FIELD icon)\n" +
            "  doubletap TEXT        two quick taps on what shows TEXT\n" +
            "  type FIELD = TEXT     type into the entry or editor whose placeholder (or the label before it) is FIELD\n" +
            "  enter FIELD           press the keyboard's action key (Next/Done/Go) in that entry\n" +
            "  toggle TEXT           flip the switch beside TEXT\n" +
            "  slide TEXT = LOW - HIGH  drag the thumbs of the range slider after TEXT to LOW and HIGH\n" +
            "  pick ITEM             choose ITEM in the picker that offers it (or: pick PICKER = ITEM)\n" +
            "  answer BUTTON         press a button of the open dialog or action sheet\n" +
            "  refresh               pull the list down to refresh it\n" +
            "  swipe left|right      swipe the carousel on screen to its next (left) or previous (right) item\n" +
            "  back                  the Back key\n" +
            "  push {JSON}           a Firebase data message, e.g. push {\"title\":\"Trip\",\"body\":\"Gate changed\"}\n" +
            "  token VALUE           Firebase hands the app a new registration token\n" +
            "  notification          open the newest notification in the tray\n" +
            "  link URL              open an app link in the running app, e.g. link dash://checkin?tripId=1\n" +
            "  sleep / resume        send the app to the background / bring it back (or reopen it once closed)\n" +
            "  wait TEXT             wait (up to 30 s) until the screen shows TEXT\n" +
            "  screen                show the screen again\n" +
            "  help                  this list\n" +
            "  quit                  leave";

        readonly object handset;

        AndroidPhone(object handset)
        {
            this.handset = handset;
        }

        // Starts Dash (arguments as on the command line: --data DIR, --assets DIR, --link PATH?QUERY, --push TITLE|BODY).
        // shown receives, as it happens, what the app hands to the phone ("[url] …", "[notification] …", "[crash] …").
        public static AndroidPhone Start(string[] args = null, Action<string> shown = null)
        {
            var folder = Path.GetDirectoryName(typeof(AndroidPhone).Assembly.Location);
            var process = new AppProcess(folder);
            var assembly = process.LoadFromAssemblyName(typeof(AndroidPhone).Assembly.GetName());
            var type = assembly.GetType("AndroidHost." + nameof(Handset), throwOnError: true);
            var phone = new AndroidPhone(Activator.CreateInstance(type, nonPublic: true));
            phone.Call(nameof(Handset.Start), args ?? Array.Empty<string>(), shown);
            return phone;
        }

        // The app's data folder (pass it as --data to start the app again with what it kept).
        public string DataDirectory => (string)Call("get_" + nameof(Handset.DataDirectory));

        // Everything the app handed to the phone so far ("[url] …", "[dial] …", "[notification] …"…).
        public IReadOnlyList<string> Shown => (string[])Call("get_" + nameof(Handset.Shown));

        // The app's crashes so far (exceptions that escaped the main thread, a renderer or the messaging service).
        public IReadOnlyList<string> Crashes => (string[])Call("get_" + nameof(Handset.Crashes));

        public string Screen() => (string)Call(nameof(Handset.Screen));

        // Ends the app's process, as the phone does when it kills it (Restart is a new Start with the same --data).
        public void Close() => Call(nameof(Handset.Close));

        public bool Settle(int milliseconds = 15000) => (bool)Call(nameof(Handset.Settle), milliseconds);

        public bool WaitFor(string text, int milliseconds = 30000) => (bool)Call(nameof(Handset.WaitFor), text, milliseconds);

        public void Tap(string text) => Call(nameof(Handset.Tap), text);

        public void DoubleTap(string text) => Call(nameof(Handset.DoubleTap), text);

        public void Type(string field, string text) => Call(nameof(Handset.Type), field, text);

        public void Enter(string field) => Call(nameof(Handset.Enter), field);

        public void Toggle(string text) => Call(nameof(Handset.Toggle), text);

        public void Slide(string slider, float lower, float upper) => Call(nameof(Handset.Slide), slider, lower, upper);

        /// <summary>
        /// A null picker lets both overloads reach the handset's one two-argument Pick.
        /// </summary>
        public void Pick(string item) => Call(nameof(Handset.Pick), null, item);

        public void Pick(string picker, string item) => Call(nameof(Handset.Pick), picker, item);

        public void Answer(string button) => Call(nameof(Handset.Answer), button);

        public void Refresh() => Call(nameof(Handset.Refresh));

        // "left" shows the carousel's next item, "right" the one before.
        public void Swipe(string direction) => Call(nameof(Handset.Swipe), direction);

        public void Back() => Call(nameof(Handset.Back));

        public void Sleep() => Call(nameof(Handset.Sleep));

        public void Resume() => Call(nameof(Handset.Resume));

        public void Link(string url) => Call(nameof(Handset.Link), url);

        public void Push(string json) => Call(nameof(Handset.Push), json);

        public void Token(string token) => Call(nameof(Handset.Token), token);

        public void OpenNotification() => Call(nameof(Handset.OpenNotification));

        // The column of each row the phone's content provider holds at the URI (e.g. content://com.android.calendar/events).
        public IReadOnlyList<string> Rows(string uri, string column) => (string[])Call(nameof(Handset.Rows), uri, column);

        // Removes the rows at the URI from the phone (e.g. content://com.android.calendar/calendars: no calendar account).
        public void DeleteRows(string uri) => Call(nameof(Handset.DeleteRows), uri);

        // One typed line, as the console takes it; returns what to print (the screen after it, or why it failed).
        public string Do(string line)
        {
            line = (line ?? "").Trim();
            var space = line.IndexOf(' ');
            var verb = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
            var rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            try
            {
                switch (verb)
                {
                    case "":
                    case "screen":
                        break;
                    case "help":
                        return InputHelp;
                    case "tap":
                        Tap(Need(rest, "tap TEXT"));
                        break;
                    case "doubletap":
                        DoubleTap(Need(rest, "doubletap TEXT"));
                        break;
                    case "type":
                        var (field, text) = Split(rest, "type FIELD = TEXT");
                        Type(field, text);
                        break;
                    case "enter":
                        Enter(Need(rest, "enter FIELD"));
                        break;
                    case "toggle":
                        Toggle(Need(rest, "toggle TEXT"));
                        break;
                    case "slide":
                        var (slider, range) = Split(rest, "slide TEXT = LOW - HIGH");
                        // Searching from index 1 lets LOW be negative: in "-5 - 10" the leading
                        // minus is skipped and the split falls at index 3.
                        var dash = range.IndexOf('-', 1);
                        if (dash < 0 || !float.TryParse(range.Substring(0, dash), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var low)
                            || !float.TryParse(range.Substring(dash + 1), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var high))
                            throw new ArgumentException("Usage: slide TEXT = LOW - HIGH");
                        Slide(slider, low, high);
                        break;
                    case "pick":
                        // Any '=' switches to the PICKER = ITEM form, so an item that itself
                        // contains '=' cannot be picked by name alone.
                        if (rest.Contains('='))
                        {
                            var (picker, item) = Split(rest, "pick PICKER = ITEM");
                            Pick(picker, item);
                        }
                        else
                        {
                            Pick(Need(rest, "pick ITEM"));
                        }
                        break;
                    case "answer":
                        Answer(Need(rest, "answer BUTTON"));
                        break;
                    case "refresh":
                        Refresh();
                        break;
                    case "swipe":
                        Swipe(Need(rest, "swipe left|right"));
                        break;
                    case "back":
                        Back();
                        break;
                    case "push":
                        Push(Need(rest, "push {JSON}"));
                        break;
                    case "token":
                        Token(Need(rest, "token VALUE"));
                        break;
                    case "notification":
                        OpenNotification();
                        break;
                    case "link":
                        Link(Need(rest, "link URL"));
                        break;
                    case "sleep":
                        Sleep();
                        break;
                    case "resume":
                        Resume();
                        break;
                    case "wait":
                        if (!WaitFor(Need(rest, "wait TEXT")))
                            return "(still not on screen: " + rest + ")" + Environment.NewLine + Screen();
                        break;
                    default:
                        return "Unknown input \"" + verb + "\". " + InputHelp;
                }
            }
            catch (Exception e) when (e is InvalidOperationException || e is ArgumentException || e is TimeoutException || e is System.Text.Json.JsonException)
            {
                return "! " + e.Message;
            }
            return Screen();
        }

        static string Need(string value, string usage) =>
            string.IsNullOrWhiteSpace(value) ? throw new ArgumentException("Usage: " + usage) : value;

        static (string, string) Split(string value, string usage)
        {
            var equals = value.IndexOf('=');
            if (equals <= 0)
                throw new ArgumentException("Usage: " + usage);
            return (value.Substring(0, equals).Trim(), value.Substring(equals + 1).Trim());
        }

        // The handset lives in the app's process: only strings, numbers and delegates cross over.
        object Call(string name, params object[] args)
        {
            var method = handset.GetType()
                .GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .First(m => m.Name == name && m.GetParameters().Length == args.Length);
            try
            {
                return method.Invoke(handset, args);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                // Rethrows the handset's own exception with its stack, so the catch filter in Do
                // sees InvalidOperationException and the like rather than
                // TargetInvocationException; the throw after it is never reached.
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }
    }
}
