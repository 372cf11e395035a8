/*
 * Acts as the application root. The constructor reads settings from a JSON file and records
 * install or update analytics. It then starts database initialization in the background with a
 * reset flag, creates the web API and map services, and picks a login page, an Android navigation
 * page or an iOS tabbed page as the main page. App links, whether passed to the constructor or
 * received later, go through HandleAppLinkRequest, which either starts a masquerade sign-in or
 * waits for LoadingTask and stores the navigation in NavigationTask. The lifecycle callbacks share
 * these statics: OnStart and OnResume either load data or await NavigationTask, and OnSleep stops
 * syncing and ends masquerading.
 */
using System;
using System.Threading.Tasks;
using System.Threading;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Dash.Common.Localization.Resources;
using Dash.Data;
using Dash.Data.Models;
using Dash.Data.Models.Interfaces;
using Dash.Forms.DependencyServices;
using Dash.Forms.Helpers;
using Dash.Forms.Views;
using Dash.Forms.Views.Navigation;
using Dash.Util;
using Dash.Util.Configuration;
using Dash.Util.Helpers;
using Dash.Util.Interfaces;
using Newtonsoft.Json;
using System.Diagnostics.CodeAnalysis;
using Xamarin.Essentials;
using Dash.Common.Localization;

namespace Dash.Forms
{
    public class App : Application
    {
        /// <summary>
        /// A stored database version below this, or one that fails to parse, makes
        /// GetShouldResetDatabase return true; for example "3.3.9" resets and "3.4.0" does not.
        /// </summary>
        private static readonly Version _lowestValidDatabaseVersion = new Version(3, 4, 0);

        /// <summary>
        /// Set by LoadDataAsync to the cached-data load, so HandleAppLinkRequest can wait for that
        /// load before it starts navigating.
        /// </summary>
        private static Task LoadingTask { get; set; }

        /// <summary>
        /// Null when no deep-link navigation is pending; OnEnteringForeground awaits it instead of
        /// loading data, and LoadData skips the push notification prompt while it is set.
        /// </summary>
        private static Task NavigationTask { get; set; }

        /// <summary>
        /// Started by a "masquerade" app link; a null sign-in result is replaced with an
        /// unsuccessful DataResponse.
        /// </summary>
        public static Task<DataResponse> MasqueradeTask { get; set; }

        public static int NotificationNumber { get; set; }

        public static bool AppIsInBackground { get; private set; }

        /// <summary>
        /// Read by LoadData, which may show the notification and then clears this flag whatever the
        /// outcome.
        /// </summary>
        public static bool IsPushNotification { get; set; }

        public static string NotificationBody { get; set; }

        public static string NotificationTitle { get; set; }

        /// <summary>True if the db needs to be loaded.</summary>
        public static bool InitApp { get; set; }

        /// <summary>Reference to the tabbed page for iOS.</summary>
        public static IosTabbedPage TabbedPage { get; set; }

        public static INavigation AppNavigation { get; set; }

        /// <summary>Holds a reference to the first page like LoginPage, MainPage, MapPage...any well attended page for the app</summary>
        public static ContentPage BasePageReference { get; set; }

        /// <summary>
        /// Supplied by the dependency service in the constructor; IsActivityFinishing returns false
        /// while it is still null.
        /// </summary>
        private static IDevice RuntimeDevice { get; set; }

        public static IAppSettings AppSettings { get; private set; }

        /// <summary>Initializes a new instance of the <see cref="App"/> class.</summary>
        /// <param name="path">The path.</param>
        /// <param name="query">The query.</param>
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
        public App(string path = null, string query = null)
        {
            // Must come first because InitializeWebApi and the map API below read their URLs from
            // these settings.
            AppSettings = GetAppSettings(DependencyService.Get<IFileStorage>());
            // Lets the first LoadData call proceed.
            InitApp = true;

            // Version and Builds Tracking
            VersionTracking.Track();

            // The first launch ever counts as an install; a later first launch of a new version or
            // build counts as an update and sends the version and build histories joined by "; ".
            if (VersionTracking.IsFirstLaunchEver)
            {
                AnalyticsTracker.Instance.TrackEvent("installed_app", VersionTracking.CurrentVersion);
            }
            else if (VersionTracking.IsFirstLaunchForCurrentVersion || VersionTracking.IsFirstLaunchForCurrentBuild)
            {
                AnalyticsTracker.Instance.TrackEvent(
                    "updated_app",
                    VersionTracking.CurrentVersion,
                    new System.Collections.Generic.Dictionary<string, object>
                    {
                        { "version_history", string.Join("; ", VersionTracking.VersionHistory) },
                        { "build_history", string.Join("; ", VersionTracking.BuildHistory)},
                    });
            }

            // Computed before the next lines overwrite the stored database version with the
            // running app version, so it checks the version recorded by the previous launch.
            bool shouldResetDatabase = GetShouldResetDatabase();

            RuntimeDevice = DependencyService.Get<IDevice>();
            Settings.DatabaseVersion = RuntimeDevice.AppVersionNumber;

            // Not awaited; the constructor goes on while the database initializes.
            Task.Run(() => DataLayer.Instance.InitializeDatabase(shouldResetDatabase));

            ContactTravelAdvisorService.Instance.Initialize();
            InitializeWebApi();
            Dash.Data.Mapping.GoogleMapsApi.CreateInstance(AppSettings.Urls.GoogleMaps);

            // Need to set the locale here for iOS
            Localizer.Instance.SetLocale(DependencyService.Get<ICultureInfoProvider>());
            Localizer.Instance.RefreshCachedCulture();

            // Without a user token only the login page is set up, and the constructor returns
            // before the path and query are handled.
            if (string.IsNullOrEmpty(Settings.UserToken))
            {
                var loginPage = new NavigationPage(new LoginPage())
                {
                    BarTextColor = global::Xamarin.Forms.Color.White,
                    BarBackgroundColor = Styles.PrimaryColor
                };
                AppNavigation = loginPage.Navigation;
                MainPage = loginPage;
                return;
            }
            else
            {
                // The iOS branch leaves AppNavigation as it was; if it is null,
                // HandleAppLinkRequest below returns without acting on the link.
                if (Device.RuntimePlatform == "Android")
                {
                    var navigationPage = new NavigationPage(new MainPage(Navigator.TabIndex.MyTrip));
                    AppNavigation = navigationPage.Navigation;
                    MainPage = navigationPage;
                }
                else
                {
                    // NOTE: Setting BarbackgroundColor and BarTextColor causes forms tabbed page to draw behind the navbar
                    TabbedPage = new IosTabbedPage();
                    MainPage = TabbedPage;
                }
            }

            // The returned task is discarded; HandleAppLinkRequest reports its own exceptions.
            _ = HandleAppLinkRequest(AppNavigation, path, query);
        }

        /// <summary>
        /// The token lambdas are evaluated on each use, so the web API sees later changes to the
        /// stored tokens; calling this again creates a new instance from the same settings.
        /// </summary>
        public static void InitializeWebApi() => WebApi.CreateInstance(
            RuntimeDevice,
            AppSettings.Urls.ServerBaseUrl,
            () => Settings.UserToken,
            () => Settings.AuditUserToken);

        private static bool GetShouldResetDatabase()
        {
            // An empty or unparsable value resets without any comparison; Version compares
            // numerically, so "3.10.0" counts as newer than 3.4.0 and does not reset.
            return !Version.TryParse(Settings.DatabaseVersion, out var databaseVersion) ||
                databaseVersion < _lowestValidDatabaseVersion;
        }

        private static IAppSettings GetAppSettings(IFileStorage fileStorage)
        {
            var data = fileStorage.ReadAsString("appSettings.json");
            return JsonConvert.DeserializeObject<AppSettings>(data);
        }

        public static async Task HandleAppLinkRequest(INavigation navigation, string path, string query)
        {
            // Returns before NavigationTask is touched, so any earlier value stays.
            if (navigation == null)
            {
                return;
            }

            try
            {
                // An empty path clears NavigationTask, so the next foreground entry loads data
                // normally.
                if (string.IsNullOrWhiteSpace(path))
                {
                    NavigationTask = null;
                    return;
                }

                if (string.Equals(path, "masquerade", StringComparison.OrdinalIgnoreCase))
                {
                    // The masquerade runs in the background and the method returns without setting
                    // NavigationTask; on success the client fetch is started but not awaited.
                    MasqueradeTask = Task.Run<DataResponse>(async () =>
                    {
                        var result = await SignInManager.TryStartMasqueradeAsync(query) ?? new DataResponse(false, null);
                        if (result.Successful)
                        {
                            _ = DataSyncManager.GetClientAsync();
                        }

                        return result;
                    });

                    return;
                }

                // Waits for any cached-data load started by LoadDataAsync before navigating.
                if (LoadingTask != null)
                {
                    await LoadingTask;
                }

                // The path selects the target, ignoring case: "findfuel" opens the fuel map,
                // "checkin" opens trip data with a callback that navigates to the segment
                // check-in, and any other path opens trip data; the query is passed along
                // unchanged.
                NavigationTask = string.Equals(path, "findfuel", StringComparison.OrdinalIgnoreCase) ?
                    Navigator.NavigateToFuelMap(navigation, query) :
                    string.Equals(path, "checkin", StringComparison.OrdinalIgnoreCase) ?
                        Navigator
                        .NavigateToTripData(
                            navigation,
                            query,
                            null,
                            async (segment) => await Navigator.NavigateToSegmentCheckIn(navigation, segment))
                        :
                        Navigator.NavigateToTripData(navigation, query);
            }
            catch (Exception ex)
            {
                // Failures, including those from awaiting LoadingTask, are reported in the
                // background and not rethrown.
                ExceptionHandler.Instance.SendInBackground(ex);
            }
        }

        protected override void OnAppLinkRequestReceived(Uri uri)
        {
            _ = HandleAppLinkRequest(AppNavigation, uri.Authority + uri.AbsolutePath.TrimEnd('/'), uri.Query);
            base.OnAppLinkRequestReceived(uri);
        }

        public static async Task<bool> LoadData(DataSourceOptions options = DataSourceOptions.None, bool updateUiInStages = false)
        {
            // The source is cancelled and disposed only in the catch block.
            var loadTokenSource = new CancellationTokenSource();
            var loadToken = loadTokenSource.Token;

            bool loadedInfo = false;
            // Returns false without loading once InitApp has been cleared by a failed load or a
            // shown push notification.
            if (!InitApp)
            {
                return false;
            }

            try
            {
                // Slight delay to allow the Nav Bar animations to finish before we begin loading
                await Navigator.NavigationDelayAsync(150);

                // Without a token nothing is cached or synced, so loadedInfo stays false.
                if (!string.IsNullOrEmpty(Settings.UserToken))
                {
                    await DataSyncManager.Instance.SetDataCache(options, loadToken, updateUiInStages);
                    DataSyncManager.Instance.StartSyncDataTask();
                    loadedInfo = true;
                }

                // A pending deep-link navigation takes precedence; because IsPushNotification is
                // still cleared below, that notification is then never shown.
                if (IsPushNotification && NavigationTask == null)
                {
                    DisplayPushNotification(loadToken);
                    InitApp = false;
                }
            }
            catch (Exception)
            {
                // A failure clears InitApp, so every later LoadData call returns false at once.
                loadTokenSource.Cancel();
                loadTokenSource.Dispose();
                InitApp = false;
            }

            // Cleared on every path past the InitApp check.
            IsPushNotification = false;
            return loadedInfo;
        }

        /// <summary>
        /// Display the Notification if one exists on the main thread
        /// </summary>
        /// <param name="loadToken"></param>
        private static void DisplayPushNotification(CancellationToken loadToken)
        {
            // The alert runs on the main thread and LoadData does not wait for it; choosing View
            // refreshes the user behind a loading message, then switches the main page to the
            // Alerts tab.
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (await AlertAdapter.DisplayConfirmationAsync(NotificationBody, LocalizedStrings.View,
                    LocalizedStrings.Dismiss, NotificationTitle))
                {
                    HeadsUpDisplay.Instance.ShowLoadingMessage();
                    await DataSyncManager.UpdateUser(loadToken);
                    HeadsUpDisplay.Instance.Hide();
                    Views.Navigation.MainPage.Instance.ChangeTab(Navigator.TabIndex.Alerts);
                }
            });
        }

        protected override void OnStart()
        {
            // Runs off the UI thread; OnEnteringForeground catches its own exceptions.
            Task.Run(async () => await OnEnteringForeground());
        }

        protected override void OnSleep()
        {
            AppIsInBackground = true;
            if (ChatPage.IsInitialized)
            {
                Task.Run(async () => await ChatPage.Instance.OnSleepAsync());
            }

            try
            {
                // When the two tokens differ, masquerading is stopped in the background, and any
                // error from stopping it is ignored.
                if (Settings.UserToken != Settings.AuditUserToken)
                {
                    Task.Run(async () =>
                    {
                        try
                        {
                            await SignInManager.StopMasqueradingAsync();
                        }
                        catch (Exception)
                        {
                            // do nothing
                        }
                    });
                }
            }
            finally
            {
                // In the finally block, so syncing stops even if the token check or starting the
                // task throws.
                DataSyncManager.Instance.StopSyncDataTask();
            }
        }

        protected override void OnResume()
        {
            // Foreground loading and the chat resume run as separate tasks with no ordering
            // between them.
            Task.Run(async () => await OnEnteringForeground());

            if (ChatPage.IsInitialized)
            {
                Task.Run(async () => await ChatPage.Instance.OnResumeAsync());
            }
        }

        private async Task OnEnteringForeground()
        {
            AppIsInBackground = false;

            Localizer.Instance.RefreshCachedCulture();

            try
            {
                // A pending deep-link navigation is awaited instead of loading data or asking for
                // a review.
                if (NavigationTask == null)
                {
                    // LoadDataAsync completes once its background tasks are started, not when
                    // loading finishes, so the review check below can run before the data arrives.
                    await LoadDataAsync().ConfigureAwait(false);

                    var shouldRequestReview = AppRater.Instance.ShouldRequestReview();
                    // A review is requested only when the rater allows it and this is not the
                    // first launch of the current build.
                    var isNotFirstBuild = VersionTracking.IsFirstLaunchForCurrentBuild is false;

                    if (shouldRequestReview && isNotFirstBuild)
                    {
                        await AppRater.Instance.TryRequestReviewAsync(AppRater.RequestReviewDelay);
                    }
                }
                else
                {
                    await NavigationTask;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.Instance.SendInBackground(ex);
            }
        }

        internal static bool IsActivityFinishing()
        {
            return RuntimeDevice?.IsActivityFinishing() ?? false;
        }

        private Task<bool> LoadDataAsync()
        {
            // The task is completed before returning: true when loading was started, false when
            // there is no token, or faulted if starting the tasks threw.
            var tcs = new TaskCompletionSource<bool>();

            if (!string.IsNullOrEmpty(Settings.UserToken))
            {
                try
                {
                    var tokenSource = new CancellationTokenSource();

                    // Loads cached data with staged UI updates; stored in LoadingTask so app-link
                    // handling can wait for it.
                    var tLoadCachedData = Task.Run(async () => await LoadData(DataSourceOptions.Cached, true).ConfigureAwait(false), tokenSource.Token);
                    LoadingTask = tLoadCachedData;

                    // Starts a full sync only after the cached load has finished; this
                    // continuation is not awaited.
                    _ = Task.Run(async () =>
                      {
                          var _ = await tLoadCachedData;
                          DataSyncManager.Instance.SyncData(DataSourceOptions.All);
                          return _;
                      }, tokenSource.Token).ConfigureAwait(false);

                    tcs.TrySetResult(true);
                }
                catch (Exception e)
                {
                    tcs.TrySetException(e);
                }
            }
            else
            {
                tcs.TrySetResult(false);
            }

            return tcs.Task;
        }
    }
}
