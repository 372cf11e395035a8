// Stand-in for Android.App of Mono.Android (not served here): the application, activities with their lifecycle,
// services, notifications and pending intents. Android calls the protected lifecycle methods itself; here the
// host (the console that plays the phone) calls the public Perform* methods, as Android's ActivityThread does.
// Posted notifications are shown on Phone.PhoneScreen.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Phone;
using Plugin.CurrentActivity;

namespace Android.App
{
    public class Application : Context
    {
        static Application current;

        public Application()
        {
            current = this;
        }

        public Application(IntPtr javaReference, JniHandleOwnership transfer)
            : base()
        {
            current = this;
        }

        // The application context (Application.Context on Android); a plain one when the app made none.
        public static Context Context => current ?? new Application();

        internal static Application Current => current;

        public virtual void OnCreate()
        {
        }

        public virtual void OnLowMemory()
        {
        }
    }

    public enum Result
    {
        Canceled = 0,
        FirstUser = 1,
        Ok = -1,
    }

    public class Activity : Context
    {
        bool resumed;

        public Activity()
        {
            Window = new Window(this);
            Intent = new Intent(Intent.ActionMain);
        }

        public Intent Intent { get; set; }

        public Window Window { get; }

        public View CurrentFocus => Window.CurrentFocus;

        public bool IsFinishing { get; private set; }

        public bool IsDestroyed { get; private set; }

        public Application Application => Application.Current;

        public void SetContentView(View view) => Window.SetContentView(view);

        // The lifecycle as Android drives it (ActivityThread's performCreate, performStart…).
        public void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);

        public void PerformStart() => OnStart();

        public void PerformRestart() => OnRestart();

        public void PerformResume()
        {
            resumed = true;
            OnResume();
            Window.DecorView.AttachToWindow();
        }

        public void PerformPause()
        {
            resumed = false;
            OnPause();
        }

        public void PerformStop() => OnStop();

        public void PerformDestroy()
        {
            IsDestroyed = true;
            Window.DecorView.DetachFromWindow();
            OnDestroy();
        }

        public void PerformNewIntent(Intent intent) => OnNewIntent(intent);

        public void PerformActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);

        public void StartActivityForResult(Intent intent, int requestCode) => PhoneIntents.StartForResult(this, intent, requestCode);

        /// <summary>
        /// Setting CrossCurrentActivity here is the stub's own doing; on Android the plugin learns
        /// of activities through lifecycle callbacks it registers when initialised.
        /// </summary>
        protected virtual void OnCreate(Bundle savedInstanceState)
        {
            CrossCurrentActivity.Current.Activity = this;
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnRestart()
        {
        }

        protected virtual void OnResume()
        {
            CrossCurrentActivity.Current.Activity = this;
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void OnNewIntent(Intent intent)
        {
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
        }

        public virtual void OnBackPressed() => Finish();

        public virtual void OnLowMemory()
        {
        }

        // Android finishes the activity after the current message: pause, stop, destroy.
        public void Finish()
        {
            if (IsFinishing)
                return;
            IsFinishing = true;
            MainQueue.Post(() =>
            {
                if (resumed)
                    PerformPause();
                PerformStop();
                PerformDestroy();
            });
        }

        // The task goes to the background: the activity is paused and stopped, not destroyed.
        public bool MoveTaskToBack(bool nonRoot)
        {
            MainQueue.Post(() =>
            {
                if (resumed)
                {
                    PerformPause();
                    PerformStop();
                }
            });
            // This is always true here; Android returns false when the activity is not the task's
            // root and nonRoot is false.
            return true;
        }
    }

    public class Service : Context
    {
        public virtual void OnCreate()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string RoundIcon { get; set; }
        public string Theme { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
        public bool Debuggable { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
    }

    public enum NotificationImportance
    {
        None = 0,
        Min = 1,
        Low = 2,
        Default = 3,
        High = 4,
        Max = 5,
    }

    public enum NotificationVisibility
    {
        Secret = -1,
        Private = 0,
        Public = 1,
    }

    [Flags]
    public enum PendingIntentFlags
    {
        OneShot = 0x40000000,
        NoCreate = 0x20000000,
        CancelCurrent = 0x10000000,
        UpdateCurrent = 0x08000000,
        Immutable = 0x04000000,
    }

    public sealed class PendingIntent : Java.Lang.Object
    {
        PendingIntent(Intent intent, PendingIntentFlags flags)
        {
            Intent = intent;
            Flags = flags;
        }

        // What the phone starts when the pending intent is sent (the host reads it when a notification is tapped).
        public Intent Intent { get; }

        public PendingIntentFlags Flags { get; }

        /// <summary>
        /// Here the context and requestCode are ignored, and each call gives a new PendingIntent
        /// that holds a copy of the intent. Android returns the existing PendingIntent for an equal
        /// intent and request code, and applies UpdateCurrent or CancelCurrent to it.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            var copy = new Intent { Action = intent.Action, Data = intent.Data, Type = intent.Type, Component = intent.Component, Flags = intent.Flags };
            if (intent.Extras != null)
                copy.PutExtras(intent.Extras);
            return new PendingIntent(copy, flags);
        }
    }

    public sealed class Notification : Java.Lang.Object
    {
        public const string ExtraTitle = "android.title";
        public const string ExtraText = "android.text";

        public Notification(string channelId)
        {
            ChannelId = channelId;
        }

        public string ChannelId { get; }

        public Bundle Extras { get; } = new Bundle();

        public PendingIntent ContentIntent { get; set; }

        public string TickerText { get; set; }

        public long When { get; set; }

        public int Icon { get; set; }

        public bool AutoCancel { get; set; }
    }

    public sealed class NotificationChannel : Java.Lang.Object
    {
        bool showBadge = true;

        public NotificationChannel(string id, Java.Lang.ICharSequence name, NotificationImportance importance)
        {
            Id = id;
            Name = name?.ToString();
            Importance = importance;
        }

        public string Id { get; }

        public string Name { get; }

        public NotificationImportance Importance { get; }

        public string Description { get; set; }

        public NotificationVisibility LockscreenVisibility { get; set; }

        /// <summary>
        /// The argument is ignored and showBadge stays true, whereas Android stores the setting on
        /// the channel.
        /// </summary>
        public void SetShowBadge(bool showBadge)
        {
        }
    }

    // The phone's notification tray. Since Android 8 a notification needs a channel the app created.
    public sealed class NotificationManager : Java.Lang.Object
    {
        internal static readonly NotificationManager Phone = new NotificationManager();

        readonly Dictionary<string, NotificationChannel> channels = new Dictionary<string, NotificationChannel>();
        readonly List<Android.Service.Notification.StatusBarNotification> active = new List<Android.Service.Notification.StatusBarNotification>();

        NotificationManager()
        {
        }

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (channels)
                channels[channel.Id] = channel;
        }

        public NotificationChannel GetNotificationChannel(string channelId)
        {
            lock (channels)
                return channels.TryGetValue(channelId, out var channel) ? channel : null;
        }

        /// <summary>
        /// A notification without a small icon is still posted here; Android rejects it with an
        /// exception.
        /// </summary>
        public void Notify(int id, Notification notification)
        {
            if ((int)Build.VERSION.SdkInt >= 26 && GetNotificationChannel(notification.ChannelId ?? "") == null)
            {
                PhoneScreen.Show("log", $"No Channel found for notification {id} (channel {notification.ChannelId})");
                return;
            }
            lock (active)
            {
                active.RemoveAll(n => n.Id == id);
                active.Add(new Android.Service.Notification.StatusBarNotification(id, notification));
            }
            PhoneScreen.Show("notification", $"{notification.Extras.GetString(Notification.ExtraTitle)}: {notification.Extras.GetString(Notification.ExtraText)}");
        }

        public void Cancel(int id)
        {
            lock (active)
                active.RemoveAll(n => n.Id == id);
        }

        public Android.Service.Notification.StatusBarNotification[] GetActiveNotifications()
        {
            lock (active)
                return active.ToArray();
        }
    }
}

namespace Android.Service.Notification
{
    public sealed class StatusBarNotification : Java.Lang.Object
    {
        internal StatusBarNotification(int id, Android.App.Notification notification)
        {
            Id = id;
            Notification = notification;
            PostTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }

        public int Id { get; }

        public Android.App.Notification Notification { get; }

        public long PostTime { get; }
    }
}

namespace Android
{
    // The platform's own resource ids (android.R).
    public sealed class Resource
    {
        public sealed class Attribute
        {
            public const int StateEnabled = 16842910;
            public const int StateChecked = 16842912;
        }
    }
}
