// Stand-in: the link between the stand-ins of Xamarin and Android and the console in stubs/AndroidHost
// that plays the phone. What a phone would show (opened URLs, dialled numbers, e-mails, share sheets,
// notifications, toasts, files opened) is handed to PhoneScreen; the main thread's work waits in MainQueue.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Phone
{
    public static class PhoneScreen
    {
        static readonly List<string> shown = new List<string>();

        public static event Action<string> Showing;

        // kind: "url", "dial", "email", "share", "clipboard", "notification", "toast", "file", "sound", "log" …
        public static void Show(string kind, string text)
        {
            var line = $"[{kind}] {text}";
            lock (shown) shown.Add(line);
            Showing?.Invoke(line);
        }

        public static IReadOnlyList<string> Shown
        {
            get { lock (shown) return shown.ToArray(); }
        }
    }

    public static class MainQueue
    {
        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();

        public static int MainThreadId { get; set; } = -1;

        public static bool IsMainThread => Thread.CurrentThread.ManagedThreadId == MainThreadId;

        public static void Post(Action action) => queue.Add(action);

        // The main thread's SynchronizationContext: awaits made on the main thread come back through the queue.
        public static SynchronizationContext Context { get; } = new QueueContext();

        sealed class QueueContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => MainQueue.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state)
            {
                if (IsMainThread) d(state);
                else
                {
                    using (var done = new ManualResetEventSlim())
                    {
                        MainQueue.Post(() => { try { d(state); } finally { done.Set(); } });
                        done.Wait();
                    }
                }
            }
            public override SynchronizationContext CreateCopy() => this;
        }

        // Waits up to the timeout for one action and runs it.
        public static bool RunOne(TimeSpan timeout)
        {
            if (!queue.TryTake(out var action, timeout))
                return false;
            action();
            return true;
        }
    }

    public static class PhoneState
    {
        static string appData;

        // The app's private files (FileSystem.AppDataDirectory); the host sets it.
        public static string AppDataDirectory
        {
            get
            {
                if (appData == null)
                {
                    appData = Path.Combine(Path.GetTempPath(), "dash-phone-" + Guid.NewGuid().ToString("N"));
                    Directory.CreateDirectory(appData);
                }
                return appData;
            }
            set { appData = value; Directory.CreateDirectory(value); }
        }

        // The app's assets folder (Android's AssetManager); the host sets it.
        public static string AssetsDirectory { get; set; }

        // What the user answers to a permission request.
        public static bool GrantPermissions { get; set; } = true;

        // Where the phone is, for Geolocation.
        public static double Latitude { get; set; } = 40.7128;
        public static double Longitude { get; set; } = -74.0060;

        // The installed app's version and build (AppInfo, VersionTracking), and the Android release (DeviceInfo).
        public static string AppVersion { get; set; } = "4.0.0";
        public static string AppBuild { get; set; } = "400";
        public static string OsVersion { get; set; } = "13";

        // The phone's language and region (Java's Locale.getDefault()), as a language tag.
        public static string Locale { get; set; } = "en-US";
    }
}
