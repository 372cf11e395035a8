// Stand-in for the phone: one run of Dash on it, inside the app's own process (AppProcess). It does what Android does
// to start the app (MainApplication.OnCreate, then MainActivity with its intent), runs the main thread, lays out what
// is shown, reads the screen and passes on the user's touches and keys. AndroidPhone is its handle from outside.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Bundle = Android.OS.Bundle;
using Android.Runtime;
using Dash.Droid;
using Dash.Droid.Firebase;
using Firebase.Messaging;
using Phone;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using RangeSlider = Xamarin.RangeSlider.Forms.RangeSlider;
using AView = Android.Views.View;
using AViewGroup = Android.Views.ViewGroup;
using AEditText = Android.Widget.EditText;
using MotionEvent = Android.Views.MotionEvent;
using MotionEventActions = Android.Views.MotionEventActions;
using MetaKeyStates = Android.Views.MetaKeyStates;
using ImeAction = Android.Views.InputMethods.ImeAction;
using FormsApplication = Xamarin.Forms.Application;

namespace AndroidHost
{
    internal sealed class Handset
    {
        readonly List<string> crashes = new List<string>();
        MainLooper looper;
        Quiet quiet;
        Renderers renderers;
        MainApplication application;
        MainActivity activity;
        DashFirebaseMessagingService messaging;
        Action<string> shown;
        VisualElement focused;

        public string DataDirectory { get; private set; }

        public string[] Crashes
        {
            get { lock (crashes) return crashes.ToArray(); }
        }

        public string[] Shown => PhoneScreen.Shown.ToArray();

        // Starts Dash as the phone does when its icon (or a link, or a notification) is tapped.
        public void Start(string[] args, Action<string> onShown)
        {
            var options = HostOptions.Parse(args);
            shown = onShown;
            DataDirectory = options.DataDirectory;
            Directory.CreateDirectory(DataDirectory);
            PhoneState.AppDataDirectory = DataDirectory;
            // Dash.Data keeps its database under SpecialFolder.ApplicationData, which is $XDG_CONFIG_HOME here.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", DataDirectory);
            if (options.Locale != null)
                PhoneState.Locale = options.Locale;
            if (options.Location != null)
                (PhoneState.Latitude, PhoneState.Longitude) = options.Location.Value;
            PhoneState.AssetsDirectory = options.AssetsDirectory ?? Path.Combine(Path.GetDirectoryName(typeof(MainActivity).Assembly.Location), "Assets");
            PhoneScreen.Showing += line => shown?.Invoke(line);

            looper = new MainLooper(() => renderers?.Update(FormsApplication.Current), Crash);
            quiet = new Quiet(looper);
            looper.Invoke(() =>
            {
                quiet.MarkAppWork();
                application = new MainApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
                application.OnCreate();
                messaging = new DashFirebaseMessagingService();
                messaging.OnCreate();
                Launch(StartIntent(options));
            });
            Settle();
        }

        static Intent StartIntent(HostOptions options)
        {
            var intent = new Intent(Intent.ActionMain);
            var extras = new Bundle();
            if (!string.IsNullOrEmpty(options.LinkPath))
            {
                extras.PutString("data-scheme-url-path", options.LinkPath);
                extras.PutString("data-scheme-url-query", options.LinkQuery);
            }
            if (options.PushTitle != null)
            {
                extras.PutBoolean("PushNotificationBool", true);
                extras.PutString("PushNotificationTitle", options.PushTitle);
                extras.PutString("PushNotificationBody", options.PushBody);
            }
            if (!extras.IsEmpty)
                intent.PutExtras(extras);
            return intent;
        }

        // A new MainActivity on top (on the main thread): created, started and resumed.
        void Launch(Intent intent)
        {
            activity = new MainActivity { Intent = intent };
            renderers = new Renderers(activity, Crash);
            activity.PerformCreate(null);
            activity.PerformStart();
            activity.PerformResume();
        }

        void Crash(Exception e)
        {
            // As Android's runtime does, the app's crash handlers (Raygun) see the exception first.
            try { Android.Runtime.AndroidEnvironment.Raise(e); }
            catch (Exception) { }
            var text = "Dash stopped: " + e.GetType().FullName + ": " + e.Message + Environment.NewLine + e.StackTrace;
            lock (crashes)
                crashes.Add(text);
            var lines = text.Split(Environment.NewLine);
            shown?.Invoke("[crash] " + string.Join(Environment.NewLine, lines.Take(12)) + (lines.Length > 12 ? Environment.NewLine + "   …" : ""));
        }

        // The phone ends the app's process: its main thread stops and nothing more is shown.
        public void Close()
        {
            shown = null;
            // Android stops the activity before the process goes: the app's OnSleep stops its sync timers, which
            // would otherwise go on beside the next run in this process.
            try
            {
                looper.Invoke(() =>
                {
                    if (activity != null && !activity.IsDestroyed && !activity.IsFinishing && !Dash.Forms.App.AppIsInBackground)
                    {
                        activity.PerformPause();
                        activity.PerformStop();
                    }
                });
            }
            catch (Exception)
            {
                // a process that is going away may fail as it stops
            }
            looper.Stop();
            quiet.Dispose();
        }

        // Waits until the app has done what the last input set off (at most the time given).
        public bool Settle(int milliseconds = 15000) => quiet.Wait(TimeSpan.FromMilliseconds(milliseconds));

        // Waits until the screen shows the text (at most the time given).
        public bool WaitFor(string text, int milliseconds)
        {
            var until = DateTime.UtcNow.AddMilliseconds(milliseconds);
            do
            {
                if (Screen().IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)
                    return true;
                quiet.Wait(TimeSpan.FromMilliseconds(Math.Max(1, Math.Min(2000, (until - DateTime.UtcNow).TotalMilliseconds))));
            }
            while (DateTime.UtcNow < until);
            return Screen().IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        public string Screen() => looper.Invoke(() =>
        {
            if (activity == null || activity.IsDestroyed || activity.IsFinishing)
                return "(home screen: Dash is closed; `resume` opens it)";
            if (Dash.Forms.App.AppIsInBackground)
                return "(home screen: Dash is in the background; `resume` brings it back)";
            renderers.Update(FormsApplication.Current);
            var lines = ScreenReader.Read(FormsApplication.Current);
            if (lines.Count == 0)
                return Crashes.Length > 0 ? "(blank screen: Dash has crashed)" : "(blank screen)";
            return ScreenReader.Format(lines);
        });

        // ---- the user's inputs ----

        public void Tap(string text) => Tap(text, 1);

        // Two quick taps on what shows the text (a tap recognizer that wants two taps).
        public void DoubleTap(string text) => Tap(text, 2);

        void Tap(string text, int count)
        {
            Act(() =>
            {
                var dialog = Dialogs.Pending;
                if (dialog != null)
                {
                    if (!Dialogs.Answer(text))
                        throw new InvalidOperationException($"A dialog is open; its buttons are {string.Join(", ", dialog.Buttons)}.");
                    return;
                }
                var lines = Read();
                Func<Shown, bool> kind = l => l.Kind != ShownKind.Page && l.Kind != ShownKind.Dialog && l.Kind != ShownKind.Header;
                Shown target;
                try
                {
                    // Where a plain text and a button say the same (a title above its button), the finger goes to the button.
                    target = Find(lines, text, l => kind(l) && TakesTaps(l), "to tap");
                }
                catch (InvalidOperationException)
                {
                    target = Find(lines, text, kind, "to tap");
                }
                TapLine(target, text, count);
            });
        }

        public void Type(string field, string text)
        {
            Act(() =>
            {
                var input = (InputView)FindInput(field, l => l.Kind == ShownKind.Entry || l.Kind == ShownKind.Editor, "entry or editor").Element;
                if (!input.IsEnabled || input.IsReadOnly)
                    throw new InvalidOperationException($"The field \"{field}\" can't be typed into.");
                if (focused != null && !ReferenceEquals(focused, input))
                    focused.Unfocus();
                focused = input;
                input.Focus();
                var edit = NativeEditText(input);
                if (edit != null)
                    edit.Text = text;
                if (!string.Equals(input.Text ?? "", text ?? "", StringComparison.Ordinal))
                    UserActions.Type(input, text);
            });
        }

        // The keyboard's action key (Next, Done, Go…) in an entry.
        public void Enter(string field)
        {
            Act(() =>
            {
                var input = (InputView)FindInput(field, l => l.Kind == ShownKind.Entry || l.Kind == ShownKind.Editor, "entry or editor").Element;
                var edit = NativeEditText(input);
                if (edit == null)
                    throw new InvalidOperationException($"The field \"{field}\" has no keyboard action here.");
                edit.OnEditorAction(edit.ImeOptions);
            });
        }

        public void Toggle(string text)
        {
            Act(() =>
            {
                var toggle = (Switch)FindInput(text, l => l.Kind == ShownKind.Switch, "switch").Element;
                if (!toggle.IsEnabled)
                    throw new InvalidOperationException($"The switch \"{text}\" is disabled.");
                UserActions.Toggle(toggle);
            });
        }

        // Drags the two thumbs of the range slider after the label named to the values given (the slider's units).
        public void Slide(string slider, float lower, float upper)
        {
            Act(() =>
            {
                var range = (RangeSlider)FindInput(slider, l => l.Element is RangeSlider, "range slider").Element;
                if (!range.IsEnabled)
                    throw new InvalidOperationException($"The slider \"{slider}\" is disabled.");
                range.OnDragStarted();
                range.LowerValue = lower;
                range.UpperValue = upper;
                range.OnDragCompleted();
            });
        }

        // "ITEM" picks the item in the picker that has it; "PICKER = ITEM" names the picker too.
        public void Pick(string picker, string item)
        {
            Act(() =>
            {
                var lines = Read();
                var pickers = lines.Where(l => l.Kind == ShownKind.Picker).ToList();
                if (picker != null)
                    pickers = new List<Shown> { FindInput(picker, l => l.Kind == ShownKind.Picker, "picker") };
                var found = pickers.Select(l => (Picker)l.Element)
                    .Select(p => (Picker: p, Index: IndexOf(p.Items, item)))
                    .FirstOrDefault(p => p.Index >= 0);
                if (found.Picker == null)
                    throw new NotShownException($"No picker on screen offers \"{item}\".");
                if (!found.Picker.IsEnabled)
                    throw new InvalidOperationException("That picker is disabled.");
                UserActions.Pick(found.Picker, found.Index);
            });
        }

        public void Answer(string button)
        {
            Act(() =>
            {
                var dialog = Dialogs.Pending ?? throw new NotShownException("No dialog is open.");
                if (!Dialogs.Answer(button))
                    throw new InvalidOperationException($"The dialog has no button \"{button}\"; its buttons are {string.Join(", ", dialog.Buttons)}.");
            });
        }

        // Pulls a list down to refresh it (the first list with pull-to-refresh when none is named).
        public void Refresh()
        {
            Act(() =>
            {
                var list = Read().Select(l => l.Element).OfType<ListView>().FirstOrDefault(l => l.IsPullToRefreshEnabled)
                    ?? throw new InvalidOperationException("No list on screen can be pulled to refresh.");
                UserActions.PullToRefresh(list);
            });
        }

        // A swipe across the carousel on screen: "left" brings the next item, "right" the one before.
        public void Swipe(string direction)
        {
            Act(() =>
            {
                var step = string.Equals(direction, "left", StringComparison.OrdinalIgnoreCase) ? 1
                    : string.Equals(direction, "right", StringComparison.OrdinalIgnoreCase) ? -1
                    : throw new ArgumentException("Usage: swipe left|right");
                if (activity == null || activity.IsDestroyed || activity.IsFinishing)
                    throw new InvalidOperationException("Dash is closed; `resume` opens it.");
                var carousel = ScreenTree.Descendants(ScreenTree.GetShownPage(FormsApplication.Current)).OfType<CarouselView>().FirstOrDefault()
                    ?? throw new InvalidOperationException("Nothing on screen can be swiped.");
                var count = carousel.ItemsSource?.Cast<object>().Count() ?? 0;
                var position = Math.Max(0, Math.Min(count - 1, carousel.Position + step));
                if (position != carousel.Position)
                    UserActions.Swipe(carousel, position);
            });
        }

        // The Back key: a dialog is dismissed; otherwise the activity handles it.
        public void Back()
        {
            Act(() =>
            {
                if (Dialogs.Pending != null)
                {
                    Dialogs.Answer(null);
                    return;
                }
                RequireActivity().OnBackPressed();
            });
        }

        // The phone's task switcher: the app goes to the background (paused, stopped).
        public void Sleep()
        {
            Act(() =>
            {
                RequireActivity().PerformPause();
                activity.PerformStop();
            });
        }

        // Back to the app: the stopped activity restarts; a closed one is created anew, as from the launcher.
        public void Resume()
        {
            Act(() =>
            {
                if (activity == null || activity.IsDestroyed || activity.IsFinishing)
                {
                    Launch(new Intent(Intent.ActionMain));
                    return;
                }
                activity.PerformRestart();
                activity.PerformStart();
                activity.PerformResume();
            });
        }

        // An app link opened while Dash runs (a VIEW intent to the activity).
        public void Link(string url)
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out _))
                throw new ArgumentException($"\"{url}\" is not an absolute URL.");
            Act(() => RequireActivity().PerformNewIntent(new Intent(Intent.ActionView, Android.Net.Uri.Parse(url))));
        }

        // A data message from Firebase, delivered to the app's messaging service on a worker thread as FCM does.
        public void Push(string json)
        {
            var data = new Bundle();
            using (var document = JsonDocument.Parse(json))
            {
                if (document.RootElement.ValueKind != JsonValueKind.Object)
                    throw new ArgumentException("push takes a JSON object, e.g. {\"title\":\"Flight\",\"body\":\"Gate changed\"}.");
                foreach (var property in document.RootElement.EnumerateObject())
                    data.PutString(property.Name, property.Value.ValueKind == JsonValueKind.String ? property.Value.GetString() : property.Value.GetRawText());
            }
            OnService(() => messaging.OnMessageReceived(new RemoteMessage(data)));
        }

        // Firebase hands the app a new registration token.
        public void Token(string token) => OnService(() => messaging.OnNewToken(token));

        // What the phone's content provider at the URI holds (e.g. content://com.android.calendar/events): the column
        // of each row, as another app on the phone (the calendar) reads it.
        public string[] Rows(string uri, string column) => looper.Invoke(() =>
        {
            var rows = new List<string>();
            using (var cursor = Android.App.Application.Context.ContentResolver.Query(Android.Net.Uri.Parse(uri), new[] { column }, null, null, null))
                while (cursor.MoveToNext())
                    rows.Add(cursor.GetString(0));
            return rows.ToArray();
        });

        // Removes the rows at the URI, as the phone's settings do (e.g. removing its calendar account).
        public void DeleteRows(string uri) => Act(() => Android.App.Application.Context.ContentResolver.Delete(Android.Net.Uri.Parse(uri), null, null));

        // Opens the newest notification in the tray (its pending intent starts the activity with its extras).
        public void OpenNotification()
        {
            Act(() =>
            {
                var manager = (Android.App.NotificationManager)activity.GetSystemService(Context.NotificationService);
                var newest = manager.GetActiveNotifications().OrderBy(n => n.PostTime).LastOrDefault()
                    ?? throw new InvalidOperationException("No notification in the tray.");
                if (newest.Notification.AutoCancel)
                    manager.Cancel(newest.Id);
                var intent = newest.Notification.ContentIntent?.Intent ?? throw new InvalidOperationException("The notification opens nothing.");
                if (activity != null && !activity.IsDestroyed && !activity.IsFinishing && !Dash.Forms.App.AppIsInBackground)
                {
                    activity.PerformPause();
                    activity.PerformStop();
                }
                Launch(intent);
            });
        }

        void OnService(Action work)
        {
            var thread = new Thread(() =>
            {
                quiet.MarkAppWork();
                try { work(); }
                catch (Exception e) { Crash(e); }
            }) { IsBackground = true, Name = "firebase-messaging" };
            thread.Start();
            thread.Join();
            Settle();
        }

        // ---- helpers ----

        // What an input acts on and doesn't find may be on its way (a dialog, the next page): as a person does, the input
        // waits a few seconds for it while the app works, and fails only then.
        void Act(Action work)
        {
            var until = DateTime.UtcNow.AddSeconds(5);
            try
            {
                while (true)
                {
                    try
                    {
                        looper.Invoke(work);
                        break;
                    }
                    catch (NotShownException) when (DateTime.UtcNow < until)
                    {
                        quiet.Wait(until - DateTime.UtcNow);
                    }
                }
            }
            catch (Exception e) when (!(e is InvalidOperationException || e is ArgumentException || e is TimeoutException))
            {
                // The input set off an exception the app didn't catch (in a click handler, a command): a crash.
                Crash(e);
            }
            Settle();
        }

        // The input's target isn't on the screen.
        sealed class NotShownException : InvalidOperationException
        {
            public NotShownException(string message)
                : base(message)
            {
            }
        }

        MainActivity RequireActivity() =>
            activity == null || activity.IsDestroyed ? throw new InvalidOperationException("Dash is closed; `resume` opens it.") : activity;

        List<Shown> Read()
        {
            if (activity == null || activity.IsDestroyed || activity.IsFinishing)
                throw new InvalidOperationException("Dash is closed; `resume` opens it.");
            renderers.Update(FormsApplication.Current);
            return ScreenReader.Read(FormsApplication.Current);
        }

        // The line that says the text: exact first, then the start of a line, then anywhere (case ignored).
        static Shown Find(List<Shown> lines, string text, Func<Shown, bool> kind, string what)
        {
            var candidates = lines.Where(kind).ToList();
            var wanted = (text ?? "").Trim();
            Func<string, bool>[] tests =
            {
                t => string.Equals(t, wanted, StringComparison.OrdinalIgnoreCase),
                t => t.StartsWith(wanted, StringComparison.OrdinalIgnoreCase),
                t => t.IndexOf(wanted, StringComparison.OrdinalIgnoreCase) >= 0,
            };
            foreach (var test in tests)
            {
                var hit = candidates.FirstOrDefault(l => l.Texts.Any(test));
                if (hit != null)
                    return hit;
            }
            throw new NotShownException($"Nothing {what} says \"{text}\" on the screen.");
        }

        // An input by its placeholder (or title), else by the label shown just before it.
        Shown FindInput(string name, Func<Shown, bool> kind, string what)
        {
            var lines = Read();
            try
            {
                return Find(lines, name, kind, what);
            }
            catch (InvalidOperationException)
            {
            }
            for (var i = 0; i < lines.Count; i++)
            {
                if (!kind(lines[i]))
                    continue;
                for (var j = i - 1; j >= 0; j--)
                {
                    if (lines[j].Kind == ShownKind.Entry || lines[j].Kind == ShownKind.Editor || lines[j].Kind == ShownKind.Switch || lines[j].Kind == ShownKind.Picker || lines[j].Kind == ShownKind.Page)
                        break;
                    if (lines[j].Texts.Any(t => Matches(t, name)))
                        return lines[i];
                    if (lines[j].Texts.Count > 0)
                        break;
                }
            }
            // A label after the switch, in the same row (a switch before its text).
            for (var i = 0; i < lines.Count - 1; i++)
                if (kind(lines[i]) && lines[i + 1].Kind == ShownKind.Text && lines[i + 1].Texts.Any(t => Matches(t, name)))
                    return lines[i];
            // A switch in a row that says the text.
            foreach (var row in lines.Where(l => l.Kind == ShownKind.Row && l.Texts.Any(t => Matches(t, name))))
            {
                var inside = lines.SkipWhile(l => l != row).Skip(1).TakeWhile(l => l.Depth > row.Depth).FirstOrDefault(kind);
                if (inside != null)
                    return inside;
            }
            throw new NotShownException($"No {what} \"{name}\" on the screen.");
        }

        static bool Matches(string shown, string wanted) =>
            shown.IndexOf((wanted ?? "").Trim(), StringComparison.OrdinalIgnoreCase) >= 0;

        static int IndexOf(IList<string> items, string item)
        {
            for (var i = 0; i < items.Count; i++)
                if (string.Equals(items[i], item?.Trim(), StringComparison.OrdinalIgnoreCase))
                    return i;
            for (var i = 0; i < items.Count; i++)
                if (Matches(items[i], item))
                    return i;
            return -1;
        }

        // A tap where the text is: on a native view it is a touch; on a Forms element it goes to the element under the
        // finger that takes taps (the label's tappable group, the button, the list row, the menu item).
        static void TapLine(Shown line, string text, int count)
        {
            if (line.Native != null)
            {
                for (var i = 0; i < count; i++)
                    Touch(line.Native, line.Kind == ShownKind.Icon ? IconX((AEditText)line.Native) : 0);
                return;
            }
            var element = line.Element;
            if (element is Cell || (element is View group && ScreenReader.HasTaps(group) && !(element is Label)))
            {
                var inner = ScreenTree.Descendants(element).FirstOrDefault(e => ScreenReader.TextsIn(e).Any(t => Matches(t, text)) && !ScreenTree.GetChildren(e).Any());
                if (inner != null)
                    element = inner;
            }
            for (var e = element; e != null; e = e.Parent)
            {
                if (e is VisualElement visual && !visual.IsEnabled)
                    throw new InvalidOperationException($"\"{text}\" is disabled.");
                if (IsTappable(e) && UserActions.Tap(e, count))
                    return;
                if (e is Page)
                    break;
            }
            throw new InvalidOperationException($"\"{text}\" does nothing when tapped.");
        }

        static bool TakesTaps(Shown line)
        {
            if (line.Native != null)
                return true;
            for (var e = line.Element; e != null && !(e is Page); e = e.Parent)
                if (IsTappable(e))
                    return true;
            return false;
        }

        static bool IsTappable(Element element) =>
            element is Button || element is MenuItem || (element is Cell cell && (cell.Parent is ListView || cell.Parent is TableView))
            || (element is View view && ScreenReader.HasTaps(view));

        // A finger down and up on a native view, at x on the screen; an untouched view passes the touch to the view it
        // sits in.
        static void Touch(AView view, float x)
        {
            var time = Environment.TickCount64;
            for (var v = view; v != null; v = Parent(v))
            {
                var down = v.DispatchTouchEvent(MotionEvent.Obtain(time, time, MotionEventActions.Down, x, 0, MetaKeyStates.None));
                var up = v.DispatchTouchEvent(MotionEvent.Obtain(time, time + 50, MotionEventActions.Up, x, 0, MetaKeyStates.None));
                if (down || up)
                    return;
            }
            throw new InvalidOperationException("Nothing answers the touch.");
        }

        // Where on the screen the icon at an edit text's end is: the middle of its end drawable.
        static float IconX(AEditText edit)
        {
            var x = edit.Width - edit.GetCompoundDrawables()[2].Bounds.Width() / 2f;
            for (AView v = edit; v != null; v = Parent(v))
                x += v.Left;
            return x;
        }

        static AView Parent(AView view)
        {
            // Android's View.getParent(): found by searching from the renderer's views upwards is not exposed here, so
            // look through the activity's views for the group that holds the view.
            return ParentIn(view.Context is Android.App.Activity a ? a.Window.DecorView : null, view);
        }

        static AView ParentIn(AView root, AView child)
        {
            if (!(root is AViewGroup group))
                return null;
            for (var i = 0; i < group.ChildCount; i++)
            {
                var c = group.GetChildAt(i);
                if (ReferenceEquals(c, child))
                    return group;
                var found = ParentIn(c, child);
                if (found != null)
                    return found;
            }
            return null;
        }

        static AEditText NativeEditText(VisualElement element)
        {
            var view = Platform.GetRenderer(element)?.View;
            return Registrar.GetRendererType(element.GetType()) == null ? null : FindEditText(view);
        }

        internal static AEditText FindEditText(AView view)
        {
            if (view is AEditText edit)
                return edit;
            if (view is AViewGroup group)
                for (var i = 0; i < group.ChildCount; i++)
                {
                    var found = FindEditText(group.GetChildAt(i));
                    if (found != null)
                        return found;
                }
            return null;
        }
    }
}
