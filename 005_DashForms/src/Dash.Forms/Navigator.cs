/*
 * Extension helpers on INavigation for pushing and popping pages, opening URLs and routing to
 * trip, booking, check-in, chat, tour and privacy screens. The push and pop wrappers check for a
 * null page or an empty stack, wait briefly before pops on Android, and pass any exception to
 * HandleNavigationException. That handler tags the report "Navigation", adds the page type and
 * title when a page is known, and sends it through ExceptionHandler with the caller's file and
 * member. Trip links go from a query string to a trip found in DataCache, syncing trips if the
 * cache lacks it. The app then switches to the AllTrips tab, clears both stacks and pushes the
 * trip and segment detail pages in order. URLs open in the system browser first and fall back to
 * an in-app WebViewPage, and booking and trip-prep launches add signed headers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Dash.Common.Localization.Resources;
using Dash.Data;
using Dash.Data.Models;
using Dash.Data.Models.Dto;
using Dash.Data.Models.Interfaces;
using Dash.Forms.Helpers;
using Dash.Forms.ViewModels;
using Dash.Forms.Views;
using Dash.Forms.Views.Controls;
using Dash.Forms.Views.Navigation;
using Dash.Util;
using Dash.Util.Interfaces;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Dash.Forms
{
    public static class Navigator
    {
        /// <summary>
        /// Positions of the main tabs. NavigateToTab uses them to select a tab, pages receive them
        /// as their owning tab, and GetSelectedTabIndex falls back to MyTrip.
        /// </summary>
        public static class TabIndex
        {
            public const int MyTrip = 0;
            public const int AllTrips = 1;
            public const int Alerts = 2;
            public const int News = 3;
            public const int More = 4;
        }

        /// <summary>
        /// Used by NavigationDelayAsync, so Android pops in this class wait 150 ms before running.
        /// </summary>
        const int DEFAULT_NAVIGATION_DELAY_IN_MILLISECONDS = 150;

        /// <summary>
        /// Sent as the apiKey query parameter on SSO URLs, and passed with AppSecret and the
        /// current timestamp to WebApi.CalculateApiSignature.
        /// </summary>
        const string ApiKey = "YOUR_API_KEY";
        const string AppSecret = "YOUR_APP_SECRET";

        /// <summary>
        /// Awaited only on Android before pop operations, giving the platform a short pause before
        /// the next stack change.
        /// </summary>
        internal static async Task NavigationDelayAsync(int millisecondsDelay = DEFAULT_NAVIGATION_DELAY_IN_MILLISECONDS)
        {
            await Task.Delay(TimeSpan.FromMilliseconds(millisecondsDelay));
        }

        /// <summary>
        /// Returns true only when PushAsync completes. A null page returns false without touching
        /// navigation. A push that throws is reported with the page's type and title and also
        /// returns false. The caller attributes carry the calling file and member into the report.
        /// </summary>
        internal static async Task<bool> PushPageAsync(this INavigation navigation, Page page, [CallerFilePath] string callerFilePath = "", [CallerMemberName] string callerMemberName = "")
        {
            if (page is null)
            {
                return false;
            }

            try
            {
                await navigation.PushAsync(page);
                return true;
            }
            catch (Exception ex)
            {
                HandleNavigationException(ex, page, callerFilePath, callerMemberName);
            }

            return false;
        }

        /// <summary>
        /// Pops only when the navigation stack holds at least one page. A failure is reported with
        /// the stack count; the count stays 0 if reading NavigationStack itself threw.
        /// </summary>
        public static async Task PopAsync(this INavigation navigation, [CallerFilePath] string callerFilePath = "", [CallerMemberName] string callerMemberName = "")
        {
            var navigationStackCount = 0;

            try
            {
                navigationStackCount = navigation.NavigationStack.Count;

                if (navigationStackCount > 0)
                {
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        await NavigationDelayAsync();
                    }

                    await navigation.PopAsync();
                }
            }
            catch (Exception ex)
            {
                ex.Data.Add("navigation stack count", navigationStackCount);
                HandleNavigationException(ex, callerFilePath, callerMemberName);
            }
        }

        /// <summary>
        /// Returns the top page of the navigation stack, or null when the stack is empty or reading
        /// it throws.
        /// </summary>
        static Page Peek(this INavigation navigation, [CallerFilePath] string callerFilePath = "", [CallerMemberName] string callerMemberName = "")
        {
            Page page = null;

            try
            {
                if (navigation.NavigationStack.Count > 0)
                {
                    page = navigation.NavigationStack.LastOrDefault();
                }
            }
            catch (Exception ex)
            {
                HandleNavigationException(ex, callerFilePath, callerMemberName);
            }

            return page;
        }

        internal static async Task PopToRootAsync(this INavigation navigation, [CallerFilePath] string callerFilePath = "", [CallerMemberName] string callerMemberName = "")
        {
            try
            {
                if (navigation.NavigationStack.Count > 0)
                {
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        await NavigationDelayAsync();
                    }

                    await navigation.PopToRootAsync();
                }
            }
            catch (Exception ex)
            {
                HandleNavigationException(ex, callerFilePath, callerMemberName);
            }
        }

        /// <summary>
        /// Reads SelectedIndex only when the top page implements ITabbedPage, so an empty stack or
        /// any other page gives MyTrip (0).
        /// </summary>
        internal static int GetSelectedTabIndex(this INavigation navigation)
        {
            var selectedIndex = TabIndex.MyTrip;

            if (Peek(navigation) is ITabbedPage tabbedPage)
            {
                selectedIndex = tabbedPage.SelectedIndex;
            }

            return selectedIndex;
        }

        /// <summary>
        /// Same null-page and error handling as PushPageAsync, but the caller gets no success flag.
        /// </summary>
        internal static async Task PushModalPageAsync(this INavigation navigation, Page page, [CallerFilePath] string callerFilePath = "", [CallerMemberName] string callerMemberName = "")
        {
            if (page is null)
            {
                return;
            }
            
            try
            {
                await navigation.PushModalAsync(page);
            }
            catch (Exception ex)
            {
                HandleNavigationException(ex, page, callerFilePath, callerMemberName);
            }
        }

        internal static async Task PopModalPageAsync(this INavigation navigation, [CallerFilePath] string callerFilePath = "", [CallerMemberName] string callerMemberName = "")
        {
            // Starts at -1 so a report can tell a count that was never read apart from an empty
            // modal stack (0).
            var modalStackCount = -1;

            try
            {
                // Unlike PopAsync, the Android delay runs before the count is read, so the count
                // reflects the stack after the pause.
                if (Device.RuntimePlatform == Device.Android)
                {
                    await NavigationDelayAsync();
                }

                modalStackCount = navigation.ModalStack.Count;

                if (modalStackCount > 0)
                {
                    await navigation.PopModalAsync();
                }
            }
            catch (Exception ex)
            {
                ex.Data.Add("modal stack count", modalStackCount);
                HandleNavigationException(ex, callerFilePath, callerMemberName);
            }
        }

        /// <summary>
        /// A blank query maps fuel locations at once with no trip context. Otherwise the query is
        /// resolved to a trip. The segment callback maps with that segment when a segment resolves;
        /// otherwise the trip callback maps without one.
        /// </summary>
        internal static async Task NavigateToFuelMap(this INavigation navigation, string query, [CallerFilePath] string callerFilePath = "", [CallerMemberName] string callerMemberName = "")
        {
            if (navigation is null)
            {
                return;
            }

            try
            {
                if (string.IsNullOrWhiteSpace(query))
                {
                    await CarRentalDetailPageViewModel.MapFuelLocations(navigation);
                    return;
                }

                await NavigateToTripData(navigation, query, async trip =>
                {
                    await CarRentalDetailPageViewModel.MapFuelLocations(navigation);
                },
                async segment =>
                {
                    await CarRentalDetailPageViewModel.MapFuelLocations(navigation, segment);
                });
            }
            catch (Exception ex)
            {
                HandleNavigationException(ex, callerFilePath, callerMemberName);
            }
        }

        /// <summary>
        /// Resolves a trip from a query string holding "tripId" and an optional 1-based "segment",
        /// then navigates to it. A trip that can't be found even after a sync leaves the user at
        /// the root page.
        /// </summary>
        internal static async Task NavigateToTripData(this INavigation navigation, string query, 
                                                      Action<ITrip> tripAction = null, Action<ISegment> segmentAction = null, 
                                                      [CallerFilePath] string callerFilePath = "", [CallerMemberName] string callerMemberName = "")
        {
            if (navigation is null)
            {
                return;
            }

            var queryStringValues = WebApi.GetQueryStringValues(query);
            var cancellationTokenSource = new CancellationTokenSource();
            var cancellationToken = cancellationTokenSource.Token;

            try
            {
                string tripId = null;
                var segmentNumber = -1;

                // "segment" is read only when "tripId" is present, so a segment number alone is
                // ignored.
                if (queryStringValues.TryGetValue("tripId", out string value))
                {
                    tripId = WebUtility.UrlDecode(value);

                    if (queryStringValues.TryGetValue("segment", out value))
                    {
                        // A failed parse sets segmentNumber to 0, which the > 0 check below treats
                        // as no segment.
                        _ = int.TryParse(value, out segmentNumber);
                    }
                }

                Trip trip = null;

                if (!string.IsNullOrEmpty(tripId))
                {
                    trip = DataCache.Instance.Trips?.Trips?.FirstOrDefault(t => t.TripId == tripId);
                }

                // A cache miss, or no tripId at all, triggers a trip sync, and the cache is
                // searched a second time after it.
                if (trip is null)
                {
                    await DataSyncManager.GetTripsUpdatedAsync(cancellationToken);
                    trip = DataCache.Instance.Trips?.Trips?.FirstOrDefault(t => t.TripId == tripId);
                }

                if (trip != null)
                {
                    ISegment segment = null;

                    if (segmentNumber > 0 && trip.Segments != null)
                    {
                        // Matches by Position first and falls back to list order. For segment=3, a
                        // segment whose Position is 3 wins; if none has it, the third element
                        // (index 2) is used; with fewer than three segments the result is null.
                        segment = trip.Segments.FirstOrDefault(s => s.Position == segmentNumber) ?? trip.Segments.ElementAtOrDefault(segmentNumber - 1);
                    }

                    await NavigateToTripData(navigation, trip, segment, tripAction, segmentAction);
                }
                else
                {
                    await PopAllAsync(navigation);
                }
            }
            catch (Exception ex)
            {
                // The token source is cancelled and disposed only on this failure path, after
                // which the error is reported.
                cancellationTokenSource.Cancel();
                cancellationTokenSource.Dispose();
                HandleNavigationException(ex, callerFilePath, callerMemberName);
            }
        }

        /// <summary>
        /// Clears modals first, then pops the navigation stack down to its root. Counts are re-read
        /// after every pop, so the loops stop once the stack really reaches the target. For
        /// example, two modals and three stacked pages give two modal pops and two regular pops,
        /// leaving the root page.
        /// </summary>
        static async Task PopAllAsync(this INavigation navigation, [CallerFilePath] string callerFilePath = "", [CallerMemberName] string callerMemberName = "")
        {
            try
            {
                var count = navigation.ModalStack.Count;
                var navigationStackCount = navigation.NavigationStack.Count;

                while (count > 0)
                {
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        await NavigationDelayAsync();
                    }

                    await navigation.PopModalAsync();
                    count = navigation.ModalStack.Count;
                }

                while (navigationStackCount > 1)
                {
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        await NavigationDelayAsync();
                    }

                    await navigation.PopAsync();
                    navigationStackCount = navigation.NavigationStack.Count;
                }
            }
            catch (Exception ex)
            {
                HandleNavigationException(ex, callerFilePath, callerMemberName);
            }
        }

        /// <summary>
        /// An empty or non-absolute URL shows the ServiceUnavailable alert and returns false.
        /// Otherwise the system browser is tried with Styles.BrowserLaunchStyle. If it returns
        /// false or throws, the in-app web view is used with its own analytics turned off, so at
        /// most one opened_url event is sent, from the end of this method.
        /// </summary>
        public static async Task<bool> NavigateToWebView(this INavigation navigation, string url, string name = "", bool shouldTrackAnalytics = true)
        {
            var openedUrl = false;

            if (string.IsNullOrEmpty(url) || !Uri.TryCreate(url, UriKind.Absolute, out Uri uri))
            {
                await AlertAdapter.DisplayAlertAsync(LocalizedStrings.ServiceUnavailable);
                return false;
            }

            try
            {
                openedUrl = await Browser.OpenAsync(uri, Styles.BrowserLaunchStyle);

                if (!openedUrl)
                {
                    openedUrl = await OpenNativeWebViewUrl(navigation, url, shouldTrackAnalytics: false);
                }
            }
            catch (Exception ex)
            {
                // The fallback also runs when the browser throws, and the exception is reported
                // only if the in-app page could not be opened either.
                if (!openedUrl)
                {
                    openedUrl = await OpenNativeWebViewUrl(navigation, url, shouldTrackAnalytics: false);
                }

                if (!openedUrl)
                {
                    ex.Data.Add("url", url);
                    HandleNavigationException(ex);
                }
            }

            // The event name is the name argument, which defaults to an empty string, and the URL
            // travels in the event details.
            if (shouldTrackAnalytics && openedUrl)
            {
                AnalyticsTracker.Instance.TrackEvent("opened_url", name, new Dictionary<string, object>
                {
                    { "url", url },
                });
            }

            return openedUrl;
        }

        /// <summary>
        /// Unpacks an ILaunchable's Url, Javascript and LocalizedTitle into the string overload. A
        /// null launchable or an empty Url shows the ServiceUnavailable alert and returns false.
        /// </summary>
        public static async Task<bool> OpenNativeWebViewUrl(this INavigation navigation, ILaunchable launchable, IDictionary<string,string> httpRequestHeaders = null, bool shouldTrackAnalytics = true)
        {
            var openedUrl = false;

            if (launchable != null && !string.IsNullOrEmpty(launchable.Url))
            {
                openedUrl = await OpenNativeWebViewUrl(navigation, launchable.Url, launchable.Javascript, launchable.LocalizedTitle, httpRequestHeaders, shouldTrackAnalytics);
            }
            else
            {
                await AlertAdapter.DisplayAlertAsync(LocalizedStrings.ServiceUnavailable);
            }

            return openedUrl;
        }

        /// <summary>
        /// The page title defaults to the URL and is cut to 30 characters plus "...". A
        /// 45-character URL with no name gives a 33-character title. The result is whatever
        /// PushPageAsync returns.
        /// </summary>
        public static async Task<bool> OpenNativeWebViewUrl(this INavigation navigation, string url, string javascript = null, string name = null, IDictionary<string, string> requestHeaders = null, bool shouldTrackAnalytics = true)
        {
            var openedUrl = false;

            if (string.IsNullOrEmpty(url))
            {
                await AlertAdapter.DisplayAlertAsync(LocalizedStrings.ServiceUnavailable);
            }
            else
            {
                if (string.IsNullOrEmpty(name))
                {
                    name = url;
                }

                if (name.Length > 30)
                {
                    name = name.Substring(0, 30) + "...";
                }

                openedUrl = await PushPageAsync(navigation, new WebViewPage(name, url, javascript, requestHeaders));

                if (shouldTrackAnalytics && openedUrl)
                {
                    AnalyticsTracker.Instance.TrackEvent("opened_url", name, new Dictionary<string, object>
                    {
                        { "url", url },
                    });
                }
            }

            return openedUrl;
        }

        /// <summary>
        /// With no booking tools nothing happens. With exactly one tool it is launched directly.
        /// With several, an InfoToolsPage under the More tab lists them all. The method returns
        /// void, so callers cannot await the launch.
        /// </summary>
        internal static async void NavigateToBookingTools(this INavigation navigation)
        {
            if (navigation is null)
            {
                return;
            }

            var bookingTools = DataCache.Instance.User?.BookingTools;

            if (bookingTools is null || bookingTools.Length == 0)
            {
                return;
            }

            if (bookingTools.Length == 1)
            {
                await NavigateToBookingTool(navigation, bookingTools[0]);
            }
            else
            {
                await PushPageAsync(
                    navigation,
                    new InfoToolsPage(LocalizedStrings.BookATrip, TabIndex.More, bookingTools.ToArray<ILaunchable>(), null));
            }
        }

        /// <summary>
        /// Builds a signed SSO launch of the TripPrep page. Any failure is sent through
        /// ExceptionHandler without the Navigation tag, and no alert is shown.
        /// </summary>
        internal static async Task NavigateToTripPrep(this INavigation navigation)
        {
            if (navigation is null)
            {
                return;
            }

            try
            {
                var device = DependencyService.Get<IDevice>();
                var timestamp = WebApi.GetTimeStamp();
                // The timestamp that is signed is the same value sent in x-timestamp, so the
                // signature and the header match.
                var signature = WebApi.CalculateApiSignature(ApiKey, AppSecret, timestamp);

                // Identifies the app, device, OS, user and audit user. The audit id falls back to
                // the user token when no audit token is set. The dictionary goes to AppLauncher as
                // request headers.
                var All = new Dictionary<string, string>
                {
                    { "x-app-id", device.AppId },
                    { "x-device-id", device.DeviceId },
                    { "x-app-version", device.AppVersionNumber },
                    { "x-os-version", device.OsVersion },
                    { "x-user-id", Settings.UserToken },
                    { "x-audit-id", Settings.AuditUserToken ?? Settings.UserToken },
                    { "x-timestamp", timestamp }
                };

                // The signature is URL-encoded so it stays a single value of the sig parameter.
                var url = $"{WebApi.Instance.ServerBaseUrl}sso/TripPrep?apiKey={ApiKey}&sig={WebUtility.UrlEncode(signature)}";

                AnalyticsTracker.Instance.TrackEvent("opened_url", "TripPrep");

                var launchable = new Launchable("COVID-19 Journey Prep", "", "", url);

                await AppLauncher.LaunchAsync(navigation, launchable, All);
            }
            catch (Exception ex)
            {
                ExceptionHandler.Instance.SendInBackground(ex);
            }
        }

        /// <summary>
        /// A null tool does nothing. Tools without SSO are launched with an empty header dictionary
        /// and their URL unchanged. SSO tools get the same signed headers as trip prep and a URL
        /// with apiKey and sig appended.
        /// </summary>
        public static async Task NavigateToBookingTool(this INavigation navigation, OnlineBookingTool bookingTool)
        {
            if (bookingTool != null)
            {
                var All = new Dictionary<string, string>();

                if (bookingTool.SsoEnabled)
                {
                    var device = DependencyService.Get<IDevice>();
                    var timestamp = WebApi.GetTimeStamp();
                    var signature = WebApi.CalculateApiSignature(ApiKey, AppSecret, timestamp);

                    All.Add("x-app-id", device.AppId);
                    All.Add("x-device-id", device.DeviceId);
                    All.Add("x-app-version", device.AppVersionNumber);
                    All.Add("x-os-version", device.OsVersion);
                    All.Add("x-user-id", Settings.UserToken);
                    All.Add("x-audit-id", Settings.AuditUserToken ?? Settings.UserToken);
                    All.Add("x-timestamp", timestamp);

                    // The URL is rewritten on the object returned by Clone, not on the instance
                    // passed in.
                    bookingTool = bookingTool.Clone();
                    bookingTool.Url = $"{bookingTool.Url}?apiKey={ApiKey}&sig={WebUtility.UrlEncode(signature)}";
                }

                AnalyticsTracker.Instance.TrackEvent("opened_booking_tool", bookingTool.Name);

                await AppLauncher.LaunchAsync(navigation, bookingTool, All);
            }
        }

        /// <summary>
        /// Does nothing when the segment or its CheckIn is null. Hotel check-ins go through
        /// AppLauncher, and all other types open in the in-app web view titled with the vendor
        /// description. The check_in event is sent after either path, whether or not the page
        /// opened.
        /// </summary>
        internal static async Task NavigateToSegmentCheckIn(this INavigation navigation, ISegment segment)
        {
            var checkIn = segment?.CheckIn;

            if (checkIn is null)
            {
                return;
            }

            if (segment.SegmentType == "hotel")
            {
                await AppLauncher.LaunchAsync(navigation, checkIn);
            }
            else
            {
                // Analytics is off here because the check_in event below records this action
                // instead of an opened_url event.
                await OpenNativeWebViewUrl(navigation, checkIn.Url, checkIn.Javascript, segment.VendorDescription, null, false);
            }

            var details = new Dictionary<string, object>
            {
                { "segment_type", segment.SegmentType },
                { "vendor_code", segment.VendorCode },
                { "url", checkIn.Url },
                { "origin", segment.Start.CityCode },
                { "destination", segment.End.CityCode },
            };

            // Only flights add flight_number, taken from the segment's ShortTitle.
            if (segment.SegmentType == "flight")
            {
                details.Add("flight_number", segment.ShortTitle);
            }

            AnalyticsTracker.Instance.TrackEvent("check_in", segment.VendorDescription, details);
        }

        /// <summary>
        /// Shows the shared chat page only when it has no Parent, so a call while it is already
        /// attached does nothing.
        /// </summary>
        internal static async Task NavigateToChat(this INavigation navigation, string parentPage)
        {
            try
            {
                if (ChatPage.Instance.Parent == null)
                {
                    await ChatPage.Instance.Show(navigation, parentPage);
                }
            }
            catch (Exception ex)
            {
                HandleNavigationException(ex);
            }
        }

        /// <summary>
        /// Switches to the AllTrips tab, clears both stacks and pushes the trip detail page. When a
        /// segment is given, it then pushes that segment's detail page and runs segmentAction.
        /// Without a segment it runs tripAction instead. Each step after the tab switch waits 0.25
        /// s so the prior transition can settle.
        /// </summary>
        async static Task NavigateToTripData(this INavigation navigation, ITrip trip, ISegment segment = null,
                                             Action<ITrip> tripAction = null, Action<ISegment> segmentAction = null,
                                             [CallerFilePath] string callerFilePath = "", [CallerMemberName] string callerMemberName = "")
        {
            Page segmentDetailPage = null;

            try
            {
                var navigationDelay = TimeSpan.FromSeconds(0.25);
                NavigateToTab(TabIndex.AllTrips);
                await Task.Delay(navigationDelay);

                await PopAllAsync(navigation);

                await PushPageAsync(navigation, new TripDetailPage(LocalizedStrings.TripDetails, TabIndex.AllTrips, trip));

                if (segment != null)
                {
                    // Segment types outside these five create no detail page, but segmentAction
                    // still runs after the trip page.
                    switch (segment.SegmentType)
                    {
                        case "flight":
                            segmentDetailPage = new FlightDetailsPage(LocalizedStrings.FlightDetails, TabIndex.AllTrips, segment);
                            break;
                        case "hotel":
                            segmentDetailPage = new HotelDetailPage(LocalizedStrings.HotelDetails, TabIndex.AllTrips, segment);
                            break;
                        case "rail":
                            segmentDetailPage = new TrainDetailPage(LocalizedStrings.TrainDetails, TabIndex.AllTrips, segment);
                            break;
                        case "limo":
                            segmentDetailPage = new CarRentalDetailPage(LocalizedStrings.LimoDetails, TabIndex.AllTrips, segment);
                            break;
                        case "car_rental":
                            segmentDetailPage = new CarRentalDetailPage(LocalizedStrings.CarRentalDetails, TabIndex.AllTrips, segment);
                            break;
                    }

                    if (segmentDetailPage != null)
                    {
                        await Task.Delay(navigationDelay);
                        await PushPageAsync(navigation, segmentDetailPage);
                    }

                    if (segmentAction != null)
                    {
                        await Task.Delay(navigationDelay);
                        segmentAction(segment);
                    }
                }
                else if (tripAction != null)
                {
                    await Task.Delay(navigationDelay);
                    tripAction(trip);
                }
            }
            catch (Exception ex)
            {
                // The report carries the segment detail page when one was already created.
                HandleNavigationException(ex, segmentDetailPage, callerFilePath, callerMemberName);
            }
        }

        /// <summary>
        /// OnBoardingPageIsBusy stops overlapping calls. The flag is cleared here only when this is
        /// not the initial login; on the initial-login path this method leaves it set.
        /// </summary>
        internal static void NavigateToDashTour(this INavigation navigation)
        {
            if (TourPage.OnBoardingPageIsBusy) return;
            TourPage.OnBoardingPageIsBusy = true;

            if (Settings.IsInitialLogin)
            {
                // The modal push is queued on the main thread, so this method returns before the
                // tour page appears.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await PushModalPageAsync(navigation, new TourPage());
                });
            }
            else
            {
                TourPage.OnBoardingPageIsBusy = false;
            }
        }

        /// <summary>
        /// Fetches a new privacy URL when none is stored or the stored one has expired, and records
        /// the fetch time. This fetch sits outside the try block, so its errors reach the caller.
        /// An empty result falls back to the URL in App.AppSettings.
        /// </summary>
        internal static async Task NavigateToPrivacyPolicyAsync(this INavigation navigation, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrEmpty(Settings.PrivacyUrl) || DataCache.HasExpired(DataCache.Duration.PrivacyUrl, Settings.LastPrivacyUrlRefresh))
            {
                Settings.PrivacyUrl = await WebApi.Instance.GetPrivacyPolicyAsync(cancellationToken);
                Settings.LastPrivacyUrlRefresh = DateTime.UtcNow;
            }

            if (string.IsNullOrEmpty(Settings.PrivacyUrl))
            {
                Settings.PrivacyUrl = App.AppSettings.Urls.PrivacyPolicy;
            }

            try
            {
                // A URL that is not absolute opens nothing, but the screen view below is still
                // tracked.
                if (Uri.TryCreate(Settings.PrivacyUrl, UriKind.Absolute, out Uri uri))
                {
                    await Browser.OpenAsync(uri, Styles.BrowserLaunchStyle);
                }
            }
            catch (Exception ex)
            {
                // When the browser throws, the in-app web view shows the page under the localized
                // privacy title and the error is reported.
                await OpenNativeWebViewUrl(navigation, Settings.PrivacyUrl, null, LocalizedStrings.PrivacyPolicy, null, false);
                ExceptionHandler.Instance.SendInBackground(ex);
            }

            AnalyticsTracker.Instance.TrackScreenView("Privacy Policy");
        }

        /// <summary>
        /// On iOS, the tab's page is set as CurrentPage on App.TabbedPage, and an index outside the
        /// children does nothing. Other platforms delegate to MainPage.Instance.ChangeTab.
        /// </summary>
        static void NavigateToTab(int index)
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                if (App.TabbedPage.Children.ElementAtOrDefault(index) is Page page)
                {
                    App.TabbedPage.CurrentPage = page;
                }
            }
            else
            {
                MainPage.Instance.ChangeTab(index);
            }
        }

        /// <summary>
        /// Returns the started task instead of awaiting it. Errors thrown while starting are
        /// reported here, and later ones surface in the returned task. A URL that is not absolute
        /// returns a completed task.
        /// </summary>
        public static Task NavigateToUrlAsync(this INavigation navigation, string url, string title)
        {
            var task = Task.CompletedTask;

            try
            {
                if (Uri.TryCreate(url, UriKind.Absolute, out Uri uri))
                {
                    switch (UriHelper.DetermineSchemaType(uri))
                    {
                        case UriHelper.SchemaType.Web:
                            task = OpenNativeWebViewUrl(navigation, url, null, title);
                            break;
                        case UriHelper.SchemaType.DashMobile:
                            // The route joins the authority and the path without its trailing
                            // slash. Authority "trip" and path "/details/" give "trip/details",
                            // and the query string is passed separately.
                            task = App.HandleAppLinkRequest(navigation, uri.Authority + uri.AbsolutePath.TrimEnd('/'), uri.Query);
                            break;
                        default:
                            // Schemes that are neither web nor the app's own are handed to
                            // AppLauncher to open another app.
                            task = AppLauncher.TryLaunchApp(new Launchable(title, url, string.Empty, string.Empty, string.Empty));
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.Instance.SendInBackground(ex);
            }

            return task;
        }

        static void HandleNavigationException(Exception ex, string callerFilePath = "", string callerMemberName = "")
        {
            HandleNavigationException(ex, null, callerFilePath, callerMemberName);
        }

        /// <summary>
        /// Every report gets the Navigation tag. A known page adds its type name, and its title
        /// when the title is not empty.
        /// </summary>
        static void HandleNavigationException(Exception ex, Page page, string callerFilePath = "", string callerMemberName = "")
        {
            var tags = new List<string>
            {
                "Navigation"
            };

            if (page != null)
            {
                ex.Data.Add("page type", page.GetType().Name);

                if (!string.IsNullOrEmpty(page.Title))
                {
                    ex.Data.Add("page title", page.Title);
                }
            }

            ExceptionHandler.Instance.SendInBackground(ex, tags, callerFilePath, callerMemberName);
        }
    }
}
