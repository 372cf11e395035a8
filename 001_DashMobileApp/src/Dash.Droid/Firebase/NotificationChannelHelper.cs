/*
 * Creates the notification channels defined by DashNotificationChannel once per process. On API
 * level 26 and later each channel is registered with high importance, public lock-screen
 * visibility and a badge. On older versions nothing is created, but the flag is still set, so
 * later calls return at once.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Java.Lang;

namespace Dash.Droid.Firebase
{
    /// <summary>
    /// Registers the app's notification channels on Android API 26+.
    /// </summary>
    public static class NotificationChannelHelper
    {
        private static bool _initialized;

        public static void InitializeChannels(Context context)
        {
            if (!_initialized)
            {
                if ((int)Build.VERSION.SdkInt >= 26
                    && context.GetSystemService(Context.NotificationService)
                    is NotificationManager reg)
                {
                    foreach (var channel in new[]
                    {
                        DashNotificationChannel.TravelAlerts,
                        DashNotificationChannel.AppUpdates,
                    })
                    {
                        // The channel name is wrapped in a Java string because the constructor
                        // takes a character sequence.
                        var notificationChannel = new NotificationChannel(channel.Id, new String(channel.Name), NotificationImportance.High)
                        {
                            LockscreenVisibility = NotificationVisibility.Public,
                            Description = channel.Description,
                        };
                        notificationChannel.SetShowBadge(true);
                        reg.CreateNotificationChannel(notificationChannel);
                    }
                }
                // The flag is also set when no manager was found, so channel creation is not
                // retried.
                _initialized = true;
            }
        }
    }
}
