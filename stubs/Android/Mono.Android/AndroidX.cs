// Stand-in for the AndroidX bindings (Xamarin.AndroidX.AppCompat, .Core; not served here): the AppCompat
// activity with its action mode, the notification builder and the file provider that turns the app's files
// into content:// addresses.
using System;
using System.Collections.Generic;
using System.IO;
using Android.App;
using Android.Content;
using Android.Views;

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : Activity
    {
        // Starts a contextual action mode; null when the callback declines it.
        public AndroidX.AppCompat.View.ActionMode StartSupportActionMode(AndroidX.AppCompat.View.ActionMode.ICallback callback)
        {
            var mode = new AndroidX.AppCompat.View.ActionMode(callback);
            // After the callback accepts, AppCompat also calls OnPrepareActionMode. This stub
            // never does.
            return callback.OnCreateActionMode(mode, mode.Menu) ? mode : null;
        }
    }
}

namespace AndroidX.AppCompat.View
{
    public class ActionMode : Java.Lang.Object
    {
        readonly ICallback callback;
        bool finished;

        internal ActionMode(ICallback callback)
        {
            this.callback = callback;
        }

        internal IMenu Menu { get; } = new ModeMenu();

        public void Finish()
        {
            if (finished)
                return;
            finished = true;
            callback.OnDestroyActionMode(this);
        }

        public interface ICallback
        {
            bool OnActionItemClicked(ActionMode mode, IMenuItem item);

            bool OnCreateActionMode(ActionMode mode, IMenu menu);

            void OnDestroyActionMode(ActionMode mode);

            bool OnPrepareActionMode(ActionMode mode, IMenu menu);
        }

        sealed class ModeMenu : IMenu
        {
        }
    }
}

namespace AndroidX.Core.App
{
    public static class NotificationCompat
    {
        public class Builder : Java.Lang.Object
        {
            readonly Notification notification;

            public Builder(Context context, string channelId)
            {
                notification = new Notification(channelId);
            }

            public Builder SetContentIntent(PendingIntent intent)
            {
                notification.ContentIntent = intent;
                return this;
            }

            public Builder SetAutoCancel(bool autoCancel)
            {
                notification.AutoCancel = autoCancel;
                return this;
            }

            public Builder SetContentTitle(string title)
            {
                notification.Extras.PutString(Notification.ExtraTitle, title);
                return this;
            }

            public Builder SetContentText(string text)
            {
                notification.Extras.PutString(Notification.ExtraText, text);
                return this;
            }

            public Builder SetTicker(string tickerText)
            {
                notification.TickerText = tickerText;
                return this;
            }

            public Builder SetShowWhen(bool show)
            {
                notification.Extras.PutBoolean("android.showWhen", show);
                return this;
            }

            public Builder SetWhen(long when)
            {
                notification.When = when;
                return this;
            }

            public Builder SetSmallIcon(int icon)
            {
                notification.Icon = icon;
                return this;
            }

            public Notification Build() => notification;
        }
    }
}

namespace AndroidX.Core.Content
{
    // Shares the app's files with other apps as content://<authority>/files/<name>.
    public class FileProvider : Java.Lang.Object
    {
        static readonly Dictionary<string, string> shared = new Dictionary<string, string>();

        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            // This stub accepts any existing file and always uses the path segment files.
            // Android's FileProvider maps only files under the roots named in its paths XML, uses
            // those roots' names in the address, and does not check that the file exists.
            if (!File.Exists(file.AbsolutePath))
                throw new ArgumentException("Failed to find configured root that contains " + file.AbsolutePath);
            var uri = Android.Net.Uri.Parse($"content://{authority}/files/{Uri.EscapeDataString(file.Name)}");
            lock (shared)
                shared[uri.ToString()] = file.AbsolutePath;
            return uri;
        }

        internal static string PathOf(Android.Net.Uri uri)
        {
            if (uri == null)
                return null;
            if (uri.Scheme == "file")
                return uri.Path;
            lock (shared)
                return shared.TryGetValue(uri.ToString(), out var path) ? path : null;
        }
    }
}
