/*
 * Fetches the current Firebase messaging token, saves it in Settings and passes it to
 * PushNotificationRegistrar.RegisterDevice. GetAlertsEnabled reports whether the travel-alerts
 * notification channel exists and has not been turned off.
 */
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Dash.Droid.DependencyServices;
using Dash.Droid.Firebase;
using Dash.Forms.DependencyServices;
using Dash.Forms.Helpers;
using Firebase.Messaging;
using Xamarin.Forms;

[assembly: Dependency(typeof(DroidPushNotifications))]

namespace Dash.Droid.DependencyServices
{
    /// <summary>
    /// Registers the device's Firebase token with the Dash server so that travel alerts reach it.
    /// </summary>
    public class DroidPushNotifications : IPushNotifications
    {
        public async Task ExtractTokenAndRegister()
        {
            string token = (await FirebaseMessaging.Instance.GetToken())?.ToString();

            // Without a token nothing is saved or registered.
            if (string.IsNullOrEmpty(token))
            {
                return;
            }

            // Saved before registering, so the token is kept even if registration fails.
            Settings.PushNotificationToken = token;
            await PushNotificationRegistrar.RegisterDevice(token);
        }

        public bool GetAlertsEnabled()
        {
            var manager = Android.App.Application.Context.GetSystemService(Context.NotificationService) as NotificationManager;
            NotificationChannel channel = manager?.GetNotificationChannel(DashNotificationChannel.TravelAlerts.Id);

            // A missing channel counts as disabled, and importance None means the user has
            // switched the channel off.
            return channel != null && channel.Importance != NotificationImportance.None;
        }
    }
}
