/*
 * Opens an ILaunchable. It first tries the app by URL and then by app id. If that fails and an app
 * id exists, an action sheet lets the user choose the store page or the website. With neither a
 * URL nor an app id, the launchable opens in an in-app web view. Every web-view path sends an
 * Accept-Language header taken from the cached culture, and successful app and store opens are
 * recorded as analytics events.
 */
using System;
using System.Threading.Tasks;
using Dash.Common.Localization.Resources;
using Dash.Data.Models.Interfaces;
using Dash.Forms.DependencyServices;
using Dash.Util;
using Dash.Util.Helpers;
using Xamarin.Forms;

namespace Dash.Forms
{
    internal static class AppLauncher
    {
        private static ILauncher _launcher;
        /// <summary>
        /// Resolved on first use and cached. If no service is registered, the lookup repeats on
        /// every access and TryLaunchApp returns false.
        /// </summary>
        private static ILauncher Launcher => _launcher ?? (_launcher = DependencyService.Get<ILauncher>());

        /// <summary>
        /// Falls back to the app id only if the URL did not open. An exception from LaunchApp
        /// counts as not launched.
        /// </summary>
        internal static async Task<bool> TryLaunchApp(ILaunchable launchable, bool shouldTrackAnalytics = true)
        {
            var isLaunched = false;

            if (Launcher != null && launchable != null)
            {
                if (!string.IsNullOrEmpty(launchable.AppUrl))
                {
                    isLaunched = await Launcher.OpenUrlAsync(launchable.AppUrl);
                }

                if (!isLaunched && !string.IsNullOrEmpty(launchable.AppId))
                {
                    try
                    {
                        isLaunched = Launcher.LaunchApp(launchable.AppId);
                    }
                    catch (Exception)
                    {
                        // Something happened that prevented the app to open (e.g. provided customer URL scheme was wrong)
                        isLaunched = false;
                    }
                }
            }

            // isLaunched is false whenever launchable is null, so Name is only read from a
            // non-null launchable.
            if (shouldTrackAnalytics & isLaunched)
            {
                AnalyticsTracker.Instance.TrackEvent("opened_app", launchable.Name, new System.Collections.Generic.Dictionary<string, object> { { "name", launchable.Name }});
            }

            return isLaunched;
        }

        internal static Task LaunchAsync(INavigation navigation, ILaunchable launchable, bool shouldTrackAnalytics = true)
        {
            return LaunchAsync(navigation, launchable, null, shouldTrackAnalytics);
        }

        internal static async Task LaunchAsync(
            INavigation navigation,
            ILaunchable launchable,
            System.Collections.Generic.IDictionary<string, string> httpRequestHeaders,
            bool shouldTrackAnalytics = true)
        {
            var appIdOrUrlIsProvided = launchable != null && (!string.IsNullOrEmpty(launchable.AppUrl) || !string.IsNullOrEmpty(launchable.AppId));
            // Both branches use these headers. A dictionary supplied by the caller gets the header
            // added in place.
            var headers = AppendAcceptLanguageToHeaders(httpRequestHeaders);

            if (appIdOrUrlIsProvided)
            {
                // The store or website prompt appears only when the app could not be opened.
                if (!await TryLaunchApp(launchable, shouldTrackAnalytics))
                {
                    await LaunchAppStoreOrWebAppAsync(navigation, launchable, headers, shouldTrackAnalytics);
                }
            }
            else
            {
                await Navigator.OpenNativeWebViewUrl(navigation, launchable, headers, shouldTrackAnalytics);
            }
        }

        private static async Task<bool> OpenAppStorePageAsync(string appId, string name)
        {
            var appIsOpened = false;

            if (Launcher != null)
            {
                appIsOpened = await Launcher.OpenAppStorePageAsync(appId);
            }

            if (appIsOpened)
            {
                AnalyticsTracker.Instance.TrackEvent("opened_app_store", name, new System.Collections.Generic.Dictionary<string, object> { { "name", name } });
            }

            return appIsOpened;
        }

        private static async Task LaunchAppStoreOrWebAppAsync(
            INavigation navigation,
            ILaunchable launchable,
            System.Collections.Generic.IDictionary<string, string> httpRequestHeaders,
            bool shouldTrackAnalytics)
        {
            var prompt = string.Empty;
            // When called from LaunchAsync the header is already present, so this leaves the
            // dictionary unchanged.
            var headers = AppendAcceptLanguageToHeaders(httpRequestHeaders);

            if (!string.IsNullOrEmpty(launchable.AppId))
            {
                prompt = await DisplayAppDownloadPromptAsync(launchable);
            }

            // The chosen label decides the outcome. Any result other than these two labels or
            // Cancel shows the unavailable alert. The result stays empty when there is no app id,
            // and DisplayActionSheetAsync returns an empty string when the activity is finishing
            // or the sheet throws.
            if (prompt == LocalizedStrings.ContextualItemsNoOpenWebsite)
            {
                await Navigator.OpenNativeWebViewUrl(navigation, launchable, headers, shouldTrackAnalytics);
            }
            else if (prompt == LocalizedStrings.Yes)
            {
                // open app store
                await OpenAppStorePageAsync(launchable.AppId, launchable.Name);
            }
            else if (prompt != LocalizedStrings.Cancel)
            {
                await AlertAdapter.DisplayAlertAsync(string.Format(LocalizedStrings.UnavailableFormat,
                    launchable.LocalizedTitle));
            }
        }

        private static System.Collections.Generic.IDictionary<string, string> AppendAcceptLanguageToHeaders(System.Collections.Generic.IDictionary<string, string> httpRequestHeaders)
        {
            var headers = httpRequestHeaders ?? new System.Collections.Generic.Dictionary<string, string>();

            // An Accept-Language value supplied by the caller is kept. Otherwise the cached
            // culture's two-letter code is added, for example "en" for an English culture.
            if (!headers.ContainsKey("Accept-Language"))
            {
                System.Globalization.CultureInfo cachedCulture = Localizer.Instance.CachedCulture;
                headers.Add("Accept-Language", cachedCulture.TwoLetterISOLanguageName);
            }
            return headers;
        }

        private static async Task<string> DisplayAppDownloadPromptAsync(ILaunchable launchable)
        {
            var storeName = LocalizedStrings.AppStore;
            if (Device.RuntimePlatform == "Android")
            {
                storeName = LocalizedStrings.GooglePlayStore;
            }

            var prompt = string.Format(LocalizedStrings.DownloadAppPromptFormat, launchable.LocalizedTitle, storeName);

            // The website option appears only when the launchable has a Url.
            var buttons = !string.IsNullOrEmpty(launchable.Url)
                ? new[] {LocalizedStrings.Yes, LocalizedStrings.ContextualItemsNoOpenWebsite}
                : new[] {LocalizedStrings.Yes};
            
            // Pressing Cancel returns the Cancel label, which LaunchAppStoreOrWebAppAsync treats
            // as doing nothing.
            return await AlertAdapter.DisplayActionSheetAsync(prompt, LocalizedStrings.Cancel, buttons);
        }
    }
}
