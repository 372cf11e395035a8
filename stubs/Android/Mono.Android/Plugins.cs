// Stand-in for Plugin.CurrentActivity, Mindscape.Raygun4Net (Android), AndHUD and the Android part of
// Xamarin.Essentials (Platform); none is served here. Raygun reports go to the phone's log, never to a network;
// the HUD keeps what it shows for the host to draw.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Phone;

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Activity Activity { get; set; }

        Context AppContext { get; }

        void Init(Application application);
    }

    public static class CrossCurrentActivity
    {
        static readonly ICurrentActivity current = new CurrentActivityImplementation();

        public static ICurrentActivity Current => current;

        sealed class CurrentActivityImplementation : ICurrentActivity
        {
            Application application;

            // Set by Activity.OnCreate and OnResume, as the plugin's lifecycle callbacks would.
            public Activity Activity { get; set; }

            public Context AppContext => application ?? Application.Context;

            public void Init(Application application) => this.application = application;
        }
    }
}

namespace Mindscape.Raygun4Net.Messages
{
    public class RaygunIdentifierMessage
    {
        public RaygunIdentifierMessage(string user)
        {
            Identifier = user;
        }

        public string Identifier { get; set; }

        public bool IsAnonymous { get; set; }

        public string FullName { get; set; }

        public string UUID { get; set; }
    }
}

namespace Mindscape.Raygun4Net
{
    using Mindscape.Raygun4Net.Messages;

    public class RaygunClient
    {
        static bool crashReportingAttached;

        RaygunClient(string apiKey)
        {
            ApiKey = apiKey;
        }

        public static RaygunClient Current { get; private set; }

        public string ApiKey { get; }

        public RaygunIdentifierMessage UserInfo { get; set; }

        public static RaygunClient Initialize(string apiKey)
        {
            Current = new RaygunClient(apiKey);
            return Current;
        }

        // Unhandled exceptions are reported (by the current client) as they happen.
        public RaygunClient AttachCrashReporting()
        {
            lock (typeof(RaygunClient))
            {
                if (!crashReportingAttached)
                {
                    crashReportingAttached = true;
                    AppDomain.CurrentDomain.UnhandledException += (sender, e) =>
                    {
                        if (e.ExceptionObject is Exception exception)
                            Current?.Send(exception, new List<string> { "UnhandledException" });
                    };
                    TaskScheduler.UnobservedTaskException += (sender, e) => Current?.Send(e.Exception, new List<string> { "UnobservedTaskException" });
                    AndroidEnvironment.UnhandledExceptionRaiser += (sender, e) => Current?.Send(e.Exception, new List<string> { "UnhandledException" });
                }
            }
            return this;
        }

        public void Send(Exception exception, IList<string> tags)
        {
            var user = UserInfo == null ? "" : $" user={(UserInfo.IsAnonymous ? "anonymous " : "")}{UserInfo.Identifier}";
            var labels = tags == null || tags.Count == 0 ? "" : " [" + string.Join(", ", tags) + "]";
            PhoneScreen.Show("log", $"raygun: {exception?.GetType().Name}: {exception?.Message}{labels}{user}");
        }

        public void SendInBackground(Exception exception, IList<string> tags) => Task.Run(() => Send(exception, tags));
    }
}

namespace AndroidHUD
{
    public enum MaskType
    {
        None = 1,
        Clear = 2,
        Black = 3,
    }

    // The progress overlay: what it shows while it is up (the host draws it over the page).
    public sealed class AndHUD
    {
        static readonly AndHUD shared = new AndHUD();

        AndHUD()
        {
        }

        public static AndHUD Shared => shared;

        public bool IsShowing { get; private set; }

        public string CurrentStatus { get; private set; }

        public void Show(Context context, string status = null, int progress = -1, MaskType maskType = MaskType.Black,
            TimeSpan? timeout = null, Action clickCallback = null, bool centered = true, Action cancelCallback = null)
        {
            IsShowing = true;
            CurrentStatus = status;
            if (timeout.HasValue)
                Task.Delay(timeout.Value).ContinueWith(_ => MainQueue.Post(() => Dismiss(context)));
        }

        public void Dismiss(Context context = null)
        {
            IsShowing = false;
            CurrentStatus = null;
        }
    }
}

namespace Xamarin.Essentials
{
    public static class Platform
    {
        static Activity activity;

        // The activity Essentials works through (its permission requests and dialogs).
        public static void Init(Activity activity, Bundle bundle) => Platform.activity = activity;

        // Android passes back the user's answers here. In this stand-in Essentials asks PhoneState.GrantPermissions
        // directly and waits on nothing, so an answer only matters when it comes from another request; it is logged.
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            for (var i = 0; i < permissions.Length && i < grantResults.Length; i++)
                PhoneScreen.Show("log", $"permission {permissions[i]}: {grantResults[i]}");
        }
    }
}
