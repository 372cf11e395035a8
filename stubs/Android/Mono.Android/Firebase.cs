// Stand-in for Xamarin.Firebase.Messaging and Xamarin.Firebase.Analytics (not served here). Messages are
// delivered by the host calling the service's OnMessageReceived/OnNewToken; analytics go nowhere (nothing
// reads them).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;

namespace Firebase.Messaging
{
    public class FirebaseMessagingService : Service
    {
        // Firebase keeps the token it hands the service; FirebaseMessaging.GetToken answers with it from then on.
        public virtual void OnNewToken(string token)
        {
            FirebaseMessaging.Instance.Keep(token);
        }

        public virtual void OnMessageReceived(RemoteMessage message)
        {
        }
    }

    // The app's registration token: the last one handed to the messaging service, kept in the app's data folder as
    // Firebase keeps it; one is made on the first request when none was handed out yet.
    public sealed class FirebaseMessaging : Java.Lang.Object
    {
        public static FirebaseMessaging Instance { get; } = new FirebaseMessaging();

        static string TokenFile => System.IO.Path.Combine(Phone.PhoneState.AppDataDirectory, "firebase-token");

        FirebaseMessaging()
        {
        }

        public System.Threading.Tasks.Task<string> GetToken()
        {
            lock (this)
            {
                if (!System.IO.File.Exists(TokenFile))
                    Keep("fcm-" + Guid.NewGuid().ToString("N"));
                return System.Threading.Tasks.Task.FromResult(System.IO.File.ReadAllText(TokenFile));
            }
        }

        internal void Keep(string token)
        {
            lock (this)
                System.IO.File.WriteAllText(TokenFile, token ?? string.Empty);
        }
    }

    // A data message; its data is the bundle's string values.
    public sealed class RemoteMessage : Java.Lang.Object
    {
        public RemoteMessage(Bundle bundle)
        {
            Data = bundle == null
                ? new Dictionary<string, string>()
                : bundle.KeySet().Where(k => bundle.Get(k) is string).ToDictionary(k => k, k => bundle.GetString(k));
        }

        public IDictionary<string, string> Data { get; }
    }
}

namespace Firebase.Analytics
{
    public sealed class FirebaseAnalytics : Java.Lang.Object
    {
        static readonly FirebaseAnalytics instance = new FirebaseAnalytics();

        FirebaseAnalytics()
        {
        }

        public static class Event
        {
            public const string ScreenView = "screen_view";
        }

        public static class Param
        {
            public const string ScreenName = "screen_name";
            public const string ScreenClass = "screen_class";
        }

        public static FirebaseAnalytics GetInstance(Context context) => instance;

        public void LogEvent(string name, Bundle parameters)
        {
        }

        public void SetUserProperty(string name, string value)
        {
        }

        public void SetUserId(string id)
        {
        }
    }
}
