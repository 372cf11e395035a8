/*
 * Handles session transitions. Sign-out tears down push registration, background sync, settings,
 * analytics identity, cached data, the database and chat, then shows the login page. Masquerading
 * stores a token from the web API as the user token. Stopping a masquerade restores the saved
 * audit token, or signs out fully when there is none.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Dash.Common.Localization.Resources;
using Dash.Data;
using Dash.Data.Models;
using Dash.Data.Models.Dto;
using Dash.Forms.Views;
using Dash.Util;
using Dash.Util.Helpers;
using Dash.Util.Interfaces;
using Xamarin.Forms;

namespace Dash.Forms.Helpers
{
    public static class SignInManager
    {
        internal static async Task SignOutAsync()
        {
            try
            {
                HeadsUpDisplay.Instance.ShowLoadingMessage();
                IDevice device = DependencyService.Get<IDevice>();
                // Push unregistration is skipped on simulators.
                if (!device.IsSimulator)
                {
                    await PushNotificationRegistrar.UnregisterDevice();
                }

                // Stop background sync timer
                DataSyncManager.Instance.StopSyncDataTask();

                Settings.ResetUserSettings();

                AnalyticsTracker.Instance.SetUserProperty("rollup_code", "N/A");
                AnalyticsTracker.Instance.SetUserId("N/A");
                AnalyticsTracker.Instance.RemoveCustomUserProperty("min_next_segment_start");
                AnalyticsTracker.Instance.RemoveCustomUserProperty("min_last_segment_end");
                AnalyticsTracker.Instance.RemoveCustomUserProperty("min_last_segment_start");

                // Clear data cache
                DataCache.Instance.Clear();
                await DataLayer.Instance.ResetDatabase(CancellationToken.None);
                
                if (ChatPage.IsInitialized)
                {
                    await ChatPage.Instance.DisposeAsync();
                }
                App.InitApp = true;

                // Non-Android platforms always get a fresh login page as the root. On Android this
                // happens only in the foreground; a backgrounded Android app has its process
                // killed instead.
                if ((!App.AppIsInBackground && Device.RuntimePlatform == Device.Android) || Device.RuntimePlatform != Device.Android)
                {
                    var navPage = new NavigationPage(new LoginPage
                    {
                    })
                    {
                        BarBackgroundColor = Styles.PrimaryColor,
                        BarTextColor = Color.White
                    };

                    // The app's navigation reference is switched to the new page's navigation
                    // before that page becomes MainPage.
                    App.AppNavigation = navPage.Navigation;
                    Application.Current.MainPage = navPage;
                }
                else if (Device.RuntimePlatform == Device.Android)
                {
                    device.KillProcess();
                }

                // Not awaited, so sign-out goes on without waiting for the watch refresh.
                device.RefreshWatchDataAsync();
                HeadsUpDisplay.Instance.Hide();

                AnalyticsTracker.Instance.TrackEvent("logout", null);
            }
            catch (Exception ex)
            {
                // A failure at any step skips the remaining steps, but the loading overlay is
                // still hidden.
                ExceptionHandler.Instance.SendInBackground(ex);
                HeadsUpDisplay.Instance.Hide();
            }
        }

        internal static async Task<DataResponse<TokenModel>> TryStartMasqueradeAsync(string dataSchemeQuery)
        {
            DataResponse<TokenModel> response = null;

            try
            {
                response = await WebApi.Instance.MasqueradeAsync(dataSchemeQuery, CancellationToken.None);
                // Every exception is swallowed: null comes back if the web call throws, and the
                // token is stored only when the call and its Data both succeed.
                Settings.UserToken = response.Data.Token;
            }
            catch (Exception)
            {
            }

            return response;
        }

        internal static Task StopMasqueradingAsync()
        {
            // With an audit token saved, it becomes the user token again, client settings and the
            // cache are cleared, and a forced cloud refresh reloads the data.
            if (!string.IsNullOrEmpty(Settings.AuditUserToken))
            {
                Settings.UserToken = Settings.AuditUserToken;
                Settings.ResetClientSettings();

                DataCache.Instance.Clear();

                return DataSyncManager.Instance.SetDataCache(DataSourceOptions.CloudRefreshForced);
            }
            else
            {
                return SignOutAsync();
            }
        }
    }
}
