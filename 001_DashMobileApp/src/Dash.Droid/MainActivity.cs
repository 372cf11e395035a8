/*
 * Android entry points for the app. MainApplication runs first: it builds platform settings from a
 * bundled JSON file, starts crash reporting with the key from those settings, and registers
 * current-activity tracking. MainActivity then sets the tab and toolbar layouts, starts the Forms,
 * maps, animation and image libraries, and creates the analytics, performance and exception
 * singletons. It reads any scheme URL or push-notification extras from the launching intent and
 * hands them to the Forms App. Later it routes back presses, permission results and activity
 * results to the Forms side.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;

using Newtonsoft.Json;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

using Plugin.CurrentActivity;

using Dash.Common.Localization;
using Dash.Common.Localization.Resources;
using Dash.Data;
using Dash.Forms;
using Dash.Util;
using Dash.Util.Configuration;
using Dash.Util.Interfaces;
using Dash.Droid.Messages;
using Dash.Droid.Firebase;
using Dash.Droid.DependencyServices;
using Dash.Forms.DependencyServices;

using Lottie.Forms.Droid;

using FFImageLoading.Forms.Platform;

using AndroidX.AppCompat.View;
using ActionMode = AndroidX.AppCompat.View.ActionMode;

using static Android.OS.Build;

using Mindscape.Raygun4Net;
using Android.Content;
using Xamarin.Forms.Maps;
using Dash.Forms.Helpers;
using Dash.Forms.Views;

using Xamarin.Essentials;
using Android.Runtime;
using AndroidX.Core.Content;

namespace Dash.Droid
{
	/// <summary>
	/// Declaring ScreenSize and Orientation as handled changes keeps Android from recreating the
	/// activity on rotation or resize, and portrait is locked anyway.
	/// </summary>
	[Activity(
        Label = "Dash",
        Icon = "@drawable/ic_launcher",
        RoundIcon = "@drawable/ic_launcher_round",
        Theme = "@style/AppMainThemeSplash",
        ScreenOrientation = ScreenOrientation.Portrait,
        ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class MainActivity : 
        FormsAppCompatActivity,
        ActionMode.ICallback
    {
        /// <summary>
        /// Static, and null until the first OnCreate runs; after that it holds the resolver of the
        /// most recently created activity.
        /// </summary>
        public static Android.Content.ContentResolver ContentResolverInstance { get; private set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // These static layout ids are set before base.OnCreate and LoadApplication so the
            // Forms tab bar and toolbar are built from them.
            FormsAppCompatActivity.TabLayoutResource = Resource.Layout.BottomTabLayout;
            FormsAppCompatActivity.ToolbarResource = Resource.Layout.UberToolbarBase;

            ContentResolverInstance = ContentResolver;
            base.OnCreate(savedInstanceState);

            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            // When the activity is recreated in the same process, Forms is already initialized,
            // and this guard skips a second Init.
            if (!Xamarin.Forms.Forms.IsInitialized)
            {
                Xamarin.Forms.Forms.Init(this, savedInstanceState);
            }

            AnimationViewRenderer.Init();
            DroidFabControlFactory.Init(this);
            Xamarin.FormsMaps.Init(this, savedInstanceState);

            CachedImageRenderer.Init(false);

            NotificationChannelHelper.InitializeChannels(this);

            // Created here, before the notification branch below calls AnalyticsTracker.Instance.
            AnalyticsTracker.CreateInstance(new DroidFirebaseAnalytics(this));
            PerformanceMonitor.CreateInstance(DependencyService.Get<IFirebasePerformanceMonitor>());

            IDevice device = DependencyService.Get<IDevice>();
            IScreen screen = DependencyService.Get<IScreen>();

            // Reads PlatformSettings.Instance, so MainApplication.OnCreate must already have
            // called PlatformSettings.Init.
            InitializeExceptionHandler(device, screen);

            // Grab any SchemeURL Parameters passed to us by Notification (see AndroidManifest.xml)
            string urlPath = "";
            string urlParameters = "";
            // Bundle.GetString returns null for a missing key, so urlPath and urlParameters can
            // reach App as null. They stay empty only when there are no extras at all.
            if (Intent?.Extras != null)
            {
                urlPath = Intent.Extras.GetString("data-scheme-url-path");
                urlParameters = Intent.Extras.GetString("data-scheme-url-query");

                // Without extras this block is skipped, and the static notification fields keep
                // whatever values they already had.
                App.IsPushNotification = Intent.Extras.GetBoolean("PushNotificationBool", defaultValue: false);
                if (App.IsPushNotification)
                {
                    App.NotificationTitle = Intent.Extras.GetString("PushNotificationTitle");
                    App.NotificationBody = Intent.Extras.GetString("PushNotificationBody");

                    AnalyticsTracker.Instance.TrackEvent("opened_app_from_notification");
                }
            }

            Window?.DecorView?.SetBackgroundColor(Android.Graphics.Color.White);
            LoadApplication(new App(urlPath, urlParameters));
        }

        private static void InitializeExceptionHandler(IDevice device, IScreen screen)
        {
            IExceptionReporter reporter = DependencyService.Get<IExceptionReporter>();
            var screenInfo = new ScreenInfo(screen.Scale, screen.Height, screen.Width, device.Idiom);

            // The user is passed as a delegate, so each report reads DataCache's current user
            // rather than the user at startup.
            ExceptionHandler.CreateInstance(PlatformSettings.Instance.ApiKeys.Raygun, reporter, screenInfo,
                device, () => DataCache.Instance.User);
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // Xamarin.Essentials completes its pending permission requests only if results are
            // forwarded to it.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        /// <summary>
        /// Returns false when there is no PackageManager or when the package name is not found.
        /// Otherwise it returns true after starting the package's launch intent.
        /// </summary>
        public bool OpenApp(string packageName)
        {
            try
            {
                if (PackageManager == null)
                {
                    return false;
                }

                Intent app = PackageManager.GetLaunchIntentForPackage(packageName);
                StartActivity(app);
                return true;
            }
            catch (PackageManager.NameNotFoundException)
            {
                return false;
            }
        }

        /// <summary>
        /// Example: with only the root page on the navigation stack (count 1) and no modals, the
        /// task is moved to the background instead of popping the root.
        /// </summary>
        public override void OnBackPressed()
        {
            int navigationCount = App.AppNavigation.NavigationStack.Count;
            int modalCount = App.AppNavigation.ModalStack.Count;

            //If the LoginPage is visible we to close the whole app
            if (LoginPage.ImInLoginView)
            {
                Finish();
            }
            // For some reason the app will crash when you hit the back button if there is no root page, so we prevent that here.
            else if (navigationCount > 1 || modalCount > 0)
            {
                base.OnBackPressed();
            }
            else
            {
                MoveTaskToBack(true);
            }
        }
        public override void OnLowMemory()
        {
            base.OnLowMemory();

            HeadsUpDisplay.Instance.ShowMessage(LocalizedStrings.LowMemoryWarning);

            // A forced, blocking full collection runs on the calling thread, between showing and
            // hiding the heads-up message.
            GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced, blocking: true);

            HeadsUpDisplay.Instance.Hide();
        }

        /// <summary>
        /// The base is not called. Every result is broadcast under the "ActivityResultMessage" key,
        /// with the message itself as sender, to Forms-side subscribers.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            var message = new ActivityResultMessage
            {
                RequestCode = requestCode,
                ResultCode = resultCode,
                Data = data
            };

            MessagingCenter.Send(message, "ActivityResultMessage");
        }

        public bool OnActionItemClicked(ActionMode mode, IMenuItem item)
        {
            return true;
        }

        /// <summary>
        /// Returning true lets the action mode start; item clicks are reported as handled without
        /// doing anything.
        /// </summary>
        public bool OnCreateActionMode(ActionMode mode, IMenu menu)
        {
            return true;
        }

        public void OnDestroyActionMode(ActionMode mode)
        {

        }

        public bool OnPrepareActionMode(ActionMode mode, IMenu menu)
        {
            return true;
        }
    }

    [Application(Debuggable = false)]
    public class MainApplication : Android.App.Application
    {
        /// <summary>
        /// Android creates this object from Java, and this JNI handle constructor is what allows
        /// the runtime to wrap it.
        /// </summary>
        public MainApplication(IntPtr handle, JniHandleOwnership transfer)
          : base(handle, transfer)
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();

            // Receives a factory rather than a value; GetPlatformSettings reads
            // platformSettings.json through DroidFileStorage.
            PlatformSettings.Init(GetPlatformSettings);

            // Must follow PlatformSettings.Init because it reads the Raygun key from the settings
            // instance.
            RaygunClient.Initialize(PlatformSettings.Instance.ApiKeys.Raygun).AttachCrashReporting();

            // Registers activity lifecycle tracking so plugins can look up the current activity.
            CrossCurrentActivity.Current.Init(this);
        }

        private static IPlatformSettings GetPlatformSettings()
        {
            IFileStorage fileStorage = new DroidFileStorage();
            string json = fileStorage.ReadAsString(@"platformSettings.json");

            PlatformSettings settings = JsonConvert.DeserializeObject<PlatformSettings>(json);
            return settings;
        }
    }
}
