/*
 * Handles Firebase Cloud Messaging events: new registration tokens are stored and sent to the app
 * server, and data messages become either system-tray notifications or in-app alerts.
 * OnMessageReceived builds a DashMessage from the payload's data keys. When Forms is initialized
 * and the app is in the background, the message is posted to the tray on its channel; otherwise
 * the user is refreshed on the main thread and the message goes to DisplayMessage. DisplayMessage
 * offers an action sheet with call and link choices when the payload yields them and a plain alert
 * otherwise, falling back to the tray when no page exists. Tapping a notification opens
 * MainActivity with the message details in its extras.
 */
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.Core.App;
using Dash.Common.Localization.Resources;
using Dash.Data;
using Dash.Droid.DependencyServices;
using Dash.Forms;
using Dash.Forms.Helpers;
using Dash.Util;
using Dash.Util.Configuration;
using Dash.Util.Helpers;
using Dash.Util.Interfaces;
using Dash.Util.Values;
using Firebase.Messaging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.CurrentActivity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Dash.Droid.Firebase
{
    /// <summary>
    /// Lets Android deliver Firebase messaging events to this service.
    /// </summary>
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    [Service]
    public sealed class DashFirebaseMessagingService : FirebaseMessagingService
    {
        // Reference point for the millisecond timestamp that GetCurrentUnixTimestamp passes to the
        // notification.
        private static readonly DateTime _unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        // Static, so it spans messages; while one foreground refresh-and-display is running,
        // foreground messages that arrive meanwhile are not shown.
        private static bool _isUpdatingAlerts;

        public override void OnNewToken(string token)
        {
            // The token is sent to the server before it is stored in Settings.
            SendRegisteredTokenToAppServer(token);
            Settings.PushNotificationToken = token;
            base.OnNewToken(token);
        }

        public override void OnMessageReceived(RemoteMessage remoteMessage)
        {
            if (remoteMessage == null)
            {
                return;
            }

            // Breadcrumbs recording how far processing got; on failure they are attached to the
            // exception's data.
            var debug = new List<string>();
            try
            {
                debug.Add("Starting...");
                var message = CreateDashMessage(remoteMessage);
                debug.Add("CreateDashMessage completed.");

                // If Forms is not initialized, the message takes the foreground path even when the
                // app is in the background.
                if (Xamarin.Forms.Forms.IsInitialized && App.AppIsInBackground)
                {
                    debug.Add("App is backgrounded.");

                    PostNotificationToSystemTray(
                        message.Title,
                        message.Body,
                        message.Url,
                        message.Data,
                        message.ChannelId
                    );
                    debug.Add("PostNotificationToSystemTray completed.");
                }
                else
                {
                    debug.Add("App is in foreground.");
                    if (!_isUpdatingAlerts)
                    {
                        // Runs on the main thread: the user data is refreshed (local first, then
                        // remote), the heads-up display is hidden, and only then is the message
                        // shown.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            _isUpdatingAlerts = true;
                            debug.Add("Calling UpdateUser.");
                            await DataSyncManager.UpdateUser(new System.Threading.CancellationToken(), Dash.Data.DataSourceOptions.LocalThenRemote);
                            debug.Add("UpdateUser completed.");
                            HeadsUpDisplay.Instance?.Hide();
                            DisplayMessage(message);
                            debug.Add("DisplayMessage completed.");
                            _isUpdatingAlerts = false;
                        });
                    }
                }
            }
            catch (Exception e)
            {
                // Pairs each breadcrumb with its index, giving keys fcm_debug_0, fcm_debug_1 and
                // so on; the indices keep the keys unique.
                foreach ((string m, int i) in debug.Select((m, i) => (m, i)))
                {
                    e.Data.Add($"fcm_debug_{i}", m);
                }
                HandleException(e);
            }
        }

        private void DisplayMessage(DashMessage message)
        {
            // A message with an empty body shows nothing.
            if (string.IsNullOrWhiteSpace(message?.Body))
            {
                return;
            }

            var returnTypes = new Dictionary<string, string>();

            // A call option is offered only when the category parses as a GUID and the data yields
            // a telephony URI; the button text is the formatted number.
            if (!string.IsNullOrEmpty(message.Data) && Guid.TryParse(message.Category, out _))
            {
                var telUriPrimary = ContactTravelAdvisorService.Instance.TryCreateTelephonyUri(message.Data);
                if (telUriPrimary != null)
                {
                    var formattedPhonePrimary = string.Format(LocalizedStrings.CallNumberFormat, ContactTravelAdvisorService.Instance.FormatPhoneNumber(message.Data));
                    returnTypes.Add(formattedPhonePrimary, telUriPrimary.AbsoluteUri);
                }
            }

            if (!string.IsNullOrEmpty(message.Url))
            {
                // A link option is labelled with the description of the message's category and
                // leads to the message's URL.
                returnTypes.Add(Strings.GetFeatureDescription(message.Category), message.Url);
            }

            if (returnTypes.Any())
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (App.BasePageReference != null)
                    {
                        try
                        {
                            // The sheet returns the chosen button text; Dismiss is not a key in
                            // the dictionary, so choosing it navigates nowhere.
                            var action = await AlertAdapter.DisplayActionSheetAsync(
                                    message.Body,
                                    LocalizedStrings.Dismiss,
                                    returnTypes.Keys.ToArray());

                            AnalyticsTracker.Instance.TrackEvent("alert_view", message.Category);

                            if (returnTypes.ContainsKey(action))
                            {
                                try
                                {
                                    await Navigator.NavigateToUrlAsync(App.AppNavigation, returnTypes[action], message.Title);
                                    return;
                                }
                                catch (Exception e)
                                {
                                    HandleException(e);
                                    // If navigation fails, the error is reported and a
                                    // service-unavailable alert is shown under the message title.
                                    DisplayMessage(message.Title, LocalizedStrings.ServiceUnavailable);
                                    return;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            HandleException(ex);
                            // If the sheet itself fails, the message is shown as a plain alert
                            // instead.
                            DisplayMessage(message.Title, message.Body);
                        }
                    }
                    else
                    {
                        // With no base page to show a dialog on, the message goes to the tray on
                        // the default channel.
                        PostNotificationToSystemTray(message.Title, message.Body, message.Url, message.Data);
                    }
                });
            }
            else
            {
                // With no call or link option, a plain alert is shown and the view is tracked
                // straight away.
                DisplayMessage(message.Title, message.Body);
                AnalyticsTracker.Instance.TrackEvent("alert_view", message.Category);
            }
        }

        private void DisplayMessage(string title, string message)
        {
            if (string.IsNullOrWhiteSpace(message))
            {
                return;
            }

            Device.BeginInvokeOnMainThread(async () =>
            {
                if (App.BasePageReference != null)
                {
                    try
                    {
                        HeadsUpDisplay.Instance.Hide();
                        // When the tabbed page exists, the alert offers View, which switches to
                        // the Alerts tab; otherwise a plain dismissible alert is shown.
                        if (App.TabbedPage != null)
                        {
                            if (await AlertAdapter.DisplayConfirmationAsync(message, LocalizedStrings.View, LocalizedStrings.Dismiss))
                            {
                                App.TabbedPage.CurrentPage = App.TabbedPage.Children[Navigator.TabIndex.Alerts];
                            }
                        }
                        else
                        {
                            await AlertAdapter.DisplayAlertAsync(message, LocalizedStrings.Dismiss, title);
                        }
                    }
                    catch (Exception e)
                    {
                        HandleException(e);
                        // If the dialog fails, the message is posted to the tray instead.
                        PostNotificationToSystemTray(title, message, null, null);
                    }

                }
                else
                {
                    PostNotificationToSystemTray(title, message, null, null);
                }
            });
        }

        private void PostNotificationToSystemTray(string title, string body, string url, string data)
        {
            // Messages shown from inside the app use the Travel Alerts channel.
            PostNotificationToSystemTray(title, body, url, data, DashNotificationChannel.TravelAlerts.Id);
        }

        private void PostNotificationToSystemTray(string title, string body, string url, string data, string channelId)
        {
            // Without a notification manager nothing is posted.
            if (!(GetSystemService(Context.NotificationService) is NotificationManager manager))
            {
                return;
            }

            PendingIntent pi = CreateNotificationPendingIntent(title, body, url, data);

            // AutoCancel removes the notification once it is tapped.
            using (var builder = new NotificationCompat.Builder(this, channelId))
            {
                var notification = builder
                    .SetContentIntent(pi)
                    .SetAutoCancel(true)
                    .SetContentTitle(title)
                    .SetTicker(body)
                    .SetShowWhen(true)
                    .SetWhen(GetCurrentUnixTimestamp())
                    .SetSmallIcon(Resource.Drawable.dash_status_icon)
                    .SetContentText(body)
                    .Build();

                // Every notification uses id 0, so a new one replaces the one already in the tray.
                manager.Notify(0, notification);
            }
        }

        private PendingIntent CreateNotificationPendingIntent(string title, string body, string url, string data)
        {
            var intent = new Intent(this, typeof(MainActivity));
            var bundle = new Bundle();
            bundle.PutString("PushNotificationTitle", title);
            bundle.PutString("PushNotificationBody", body);
            bundle.PutBoolean("PushNotificationBool", true);
            // A deep link is added only when the URL is absolute and the data is empty or is
            // itself an absolute URI. For a URL with host h, path /trips/ and query ?id=5, the
            // path extra is h/trips and the query extra is ?id=5.
            if ((string.IsNullOrWhiteSpace(data) || Uri.TryCreate(data, UriKind.Absolute, out _)) && !string.IsNullOrWhiteSpace(url) && Uri.TryCreate(url, UriKind.Absolute, out var uri))
            {
                bundle.PutString("data-scheme-url-path", $"{uri.Authority}{uri.AbsolutePath.TrimEnd('/')}");
                bundle.PutString("data-scheme-url-query", uri.Query);
            }
            intent.PutExtras(bundle);
            // Request code 0 with UpdateCurrent makes all notifications share one pending intent,
            // whose extras are replaced by the latest notification's.
            var pi = PendingIntent.GetActivity(this, 0, intent, PendingIntentFlags.UpdateCurrent);
            return pi;
        }

        private static long GetCurrentUnixTimestamp()
        {
            // Milliseconds since the Unix epoch, the unit SetWhen expects.
            return (long)(DateTime.UtcNow - _unixEpoch).TotalMilliseconds;
        }

        private static DashMessage CreateDashMessage(RemoteMessage remoteMessage)
        {
            // A missing key leaves its value null; DashMessage turns nulls into empty strings or
            // the default channel.
            remoteMessage.Data.TryGetValue("title", out var title);
            remoteMessage.Data.TryGetValue("body", out var body);
            remoteMessage.Data.TryGetValue("type", out var type);
            remoteMessage.Data.TryGetValue("data", out var data);
            remoteMessage.Data.TryGetValue("android_channel_id", out var channelId);
            var url = TryGetUrl(remoteMessage, data);
            return new DashMessage(type, title, body, url, data, channelId);
        }

        private static string TryGetUrl(RemoteMessage remoteMessage, string data)
        {
            string url = string.Empty;
            // The url key is read first. If it is missing or not an absolute URI, the data value
            // is used when it is itself an absolute URI, or else the url property of data parsed
            // as a JSON object. A missing key leaves null here.
            remoteMessage.Data.TryGetValue("url", out url);
            if ((string.IsNullOrEmpty(url) || !Uri.TryCreate(url, UriKind.Absolute, out _)) && !string.IsNullOrEmpty(data))
            {
                if (Uri.TryCreate(data, UriKind.Absolute, out _))
                {
                    url = data;
                }
                else if (data.TryParseToJson(out JObject jObj))
                {
                    url = jObj["url"]?.ToString() ?? string.Empty;
                }
            }

            return url;
        }

        private static void HandleException(Exception ex)
        {
            try
            {
                // When no handler exists yet, Forms is initialized if needed and the handler is
                // created, because it is built from DependencyService lookups.
                if (ExceptionHandler.Instance == null)
                {
                    if (!Xamarin.Forms.Forms.IsInitialized)
                    {
                        Xamarin.Forms.Forms.Init(CrossCurrentActivity.Current.Activity, null);
                    }
                    InitializeExceptionHandler();
                }
                Console.WriteLine("DashFirebaseMessagingService " + ex.Message);
                ExceptionHandler.Instance?.SendInBackground(ex);
            }
            catch (Exception e)
            {
                // Errors raised while reporting are only written to the console, so exception
                // handling never throws out of the service.
                Console.WriteLine(e.Message);
            }
        }

        private static void InitializeExceptionHandler()
        {
            var exceptionReporter = DependencyService.Get<IExceptionReporter>();
            var device = DependencyService.Get<IDevice>();
            var screen = DependencyService.Get<IScreen>();
            var screenInfo = new ScreenInfo(screen.Scale, screen.Height, screen.Width, device.Idiom);
            // The user is supplied through a delegate, so it is read from the cache at report time
            // rather than now.
            ExceptionHandler.CreateInstance(PlatformSettings.Instance.ApiKeys.Raygun, exceptionReporter, screenInfo, device, () => DataCache.Instance.User);
        }

        private static void SendRegisteredTokenToAppServer(string token)
        {
            // A token is sent only when one exists and a user token is stored; otherwise it is
            // only saved to Settings.
            if (!string.IsNullOrEmpty(token) && !string.IsNullOrEmpty(Settings.UserToken))
            {
                System.Threading.Tasks.Task.Run(async () =>
                {
                    // The device is unregistered before being registered with the new token; a
                    // failed registration shows an error alert if Forms is initialized.
                    await PushNotificationRegistrar.UnregisterDevice();
                    var success = await PushNotificationRegistrar.RegisterDevice(token);
                    if (!success && Xamarin.Forms.Forms.IsInitialized)
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await AlertAdapter.DisplayAlertAsync(LocalizedStrings.UnableToRegisterForPushNotifications, LocalizedStrings.Dismiss, LocalizedStrings.Error);
                        });
                    }
                });
            }
        }
    }

    /// <summary>
    /// Null-free view of a push payload: Category comes from the type key and Body from the body
    /// key, with nulls replaced by empty strings.
    /// </summary>
    internal class DashMessage
    {
        public string Category { get; }

        public string Body { get; }

        public string Title { get; }

        public string Url { get; }

        public string Data { get; }

        public string ChannelId { get; }

        public DashMessage(string category, string title, string alert, string url, string data, string channelId)
        {
            Category = category ?? string.Empty;
            Title = title ?? string.Empty;
            Body = alert ?? string.Empty;
            Url = url ?? string.Empty;
            Data = data ?? string.Empty;
            // A payload without a channel id falls back to the Travel Alerts channel.
            ChannelId = channelId ?? DashNotificationChannel.TravelAlerts.Id;
        }
    }

    /// <summary>
    /// The channels this app posts to; NotificationChannelHelper registers both of them with the
    /// system.
    /// </summary>
    internal struct DashNotificationChannel
    {
        public string Id { get; }

        public string Name { get; }

        public string Description { get; }

        private DashNotificationChannel(string id, string name, string description = "")
        {
            Id = id ?? string.Empty;
            Name = name ?? string.Empty;
            Description = description ?? string.Empty;
        }

        internal static readonly DashNotificationChannel TravelAlerts = new DashNotificationChannel("com.briratro.dash.TRAVEL_ALERTS_CHANNEL", "Travel Alerts");
        internal static readonly DashNotificationChannel AppUpdates = new DashNotificationChannel("com.briratro.dash.APP_UPDATE_CHANNEL", "App News & Updates", "Important Dash Mobile news & updates.");
    }
}
