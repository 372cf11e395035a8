/*
 * Chooses the logo and the welcome text shown while the app loads, then refreshes both from client
 * data. The constructor fills them from Settings and the cached client, then starts
 * RefreshLogoAsync in the background. That refresh fetches the client, remotely if the cached copy
 * has expired, rebuilds the greeting and re-reads the logo URL. On the first launch of a new
 * build, OnAppearingAsync clears the logo entries from the image cache and raises
 * RequestReloadLogo in between. A Settings flag stops that clearing once it has run.
 */
using System;
using System.Threading.Tasks;
using Dash.Data;
using Dash.Data.Models.Dto;
using Dash.Forms.Helpers;
using Dash.Util;
using FFImageLoading;
using FFImageLoading.Cache;
using Xamarin.Essentials;
using Settings = Dash.Forms.Helpers.Settings;

namespace Dash.Forms.ViewModels
{
	public class LoadingPageViewModel : BaseViewModel
	{
        public const double CacheDurationInDays = 30;

        public LoadingPageViewModel()
        {
            // With no stored logo URL, the fixed fallback image name is used; RefreshLogoAsync
            // applies the same rule.
            LogoUrl = !string.IsNullOrWhiteSpace(Settings.ClientLogoUrl)
                ? Settings.ClientLogoUrl
                : "img_logo_priledor_white.png";

            SetWelcomeMessage(DataCache.Instance.Client);

            // The refresh is not awaited, so LogoUrl and WelcomeMessage may change after the
            // constructor returns.
            Task.Run(async () => await RefreshLogoAsync());
        }

        private string _logoUrl;
        public string LogoUrl
        {
            get => _logoUrl;
            set => SetProperty(ref _logoUrl, value);
        }

        private string _welcomeMessage;
        public string WelcomeMessage
        {
            get => _welcomeMessage;
            set => SetProperty(ref _welcomeMessage, value);
        }

        /// <summary>
        /// Raised after LogoUrl's image cache entry is cleared, so a view can load the image again.
        /// </summary>
        public event EventHandler<EventArgs> RequestReloadLogo;

        private void SetWelcomeMessage(ClientSummary clientSummary)
        {
            // A null client or a blank name gives the plain welcome; otherwise the name is
            // inserted into the format string.
            WelcomeMessage = !string.IsNullOrWhiteSpace(clientSummary?.Name)
                ? string.Format(Common.Localization.Resources.LocalizedStrings.WelcomeTravelerFormat, clientSummary.Name)
                : Common.Localization.Resources.LocalizedStrings.Welcome;
        }

        private async Task RefreshLogoAsync()
        {
            var cacheExpiration = DataCache.Duration.Client;
            // A missing client or timestamp is passed as DateTime.MinValue, the oldest possible
            // time.
            var clientHasExpired = DataCache.HasExpired(cacheExpiration, DataCache.Instance?.Client?.LastUpdate ?? DateTime.MinValue);
            // Expired data forces a remote fetch; otherwise any source may satisfy the request.
            var dataSourceOptions = clientHasExpired ? DataSourceOptions.Remote : DataSourceOptions.Any;

            await DataSyncManager.GetClientAsync(options: dataSourceOptions);

            // The result is read back from DataCache rather than from the call's return value.
            var client = DataCache.Instance?.Client;
            SetWelcomeMessage(client);

            // Update the Logo
            if (!string.Equals(Settings.ClientLogoUrl, LogoUrl, StringComparison.OrdinalIgnoreCase) || clientHasExpired || VersionTracking.IsFirstLaunchForCurrentBuild)
            {
                // Runs when the stored URL differs from the shown one (compared without case),
                // when the client data had expired, or on the first launch of this build.
                LogoUrl = !string.IsNullOrWhiteSpace(Settings.ClientLogoUrl)
                    ? Settings.ClientLogoUrl
                    : "img_logo_priledor_white.png";
            }
        }

        public async Task OnAppearingAsync()
        {
            // Proceeds only on the first launch of the current build, and only while the Settings
            // flag is still unset.
            if (!VersionTracking.IsFirstLaunchForCurrentBuild || Settings.InvalidatedCacheForLaunch)
                return;

            await InvalidateClientLogoCacheEntriesAsync();
        }

        private async Task InvalidateClientLogoCacheEntriesAsync()
        {
            // LogoUrl's entry is cleared before the event fires, and the bug-logo entry after it.
            // The flag is set last.
            await SafelyInvalidateCacheEntryAsync(LogoUrl);

            RequestReloadLogo?.Invoke(this, new EventArgs());

            await SafelyInvalidateCacheEntryAsync(Settings.ClientLogoBugUrl);

            Settings.InvalidatedCacheForLaunch = true;
        }

        private static async Task SafelyInvalidateCacheEntryAsync(string cacheEntryName)
        {
            // Null or empty names are skipped without touching the image cache.
            if (string.IsNullOrEmpty(cacheEntryName))
                return;

            try
            {
                await ImageService.Instance.InvalidateCacheEntryAsync(cacheEntryName, CacheType.All);
            }
            catch (Exception e)
            {
                // The entry name is attached to the exception and reported in the background.
                // Nothing is rethrown, so a failed invalidation does not stop the caller.
                e.Data.Add("CacheEntryName", cacheEntryName);
                ExceptionHandler.Instance.SendInBackground(e);
            }
        }
    }
}
