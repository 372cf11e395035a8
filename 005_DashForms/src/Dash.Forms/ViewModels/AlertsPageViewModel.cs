/*
 * Drives an alerts screen: it loads the user's alerts through DataSyncManager and DataCache,
 * filters them, shows them in an observable collection, marks unread ones as read and lets the
 * user delete all listed alerts after confirming. Loads share one cancellation token source, and
 * each new load replaces it, so a superseded load stops before touching the list. OnAppearing
 * starts a load and subscribes to a MessagingCenter refresh message; OnDisappearing unsubscribes
 * and cancels. Marking alerts as read sends that same message, which starts a further local
 * reload. Tab and app icon badge counts are reset to zero at several points.
 */
using Dash.Common.Localization.Resources;
using Dash.Data;
using Dash.Data.Models.Dto;
using Dash.Forms.Helpers;
using Dash.Util;
using Dash.Util.Interfaces;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Globalization;
using System.Windows.Input;

using Xamarin.Forms;

namespace Dash.Forms.ViewModels
{
    public sealed class AlertsPageViewModel : BaseViewModel, IDisposable
    {
        #region Private_Properties

        /// <summary>
        /// Source for the load in progress; ResetLoadingCancellationToken replaces it and
        /// CancelLoad cancels, disposes and nulls it.
        /// </summary>
        private CancellationTokenSource _loadAlertsTokenSource;
        private bool _canDeleteAll;
        private bool _disposedValue; // To detect redundant calls

        #endregion Private_Properties

        #region Public_Properties

        /// <summary>
        /// Replaced as a whole through Reset on the main thread; when there is nothing to show it
        /// holds the single Alert.NoAlerts placeholder instead of being empty.
        /// </summary>
        public ObservableRangeCollection<Alert> AlertsList { get; } = new ObservableRangeCollection<Alert>();

        /// <summary>
        /// True only when not busy and the list holds at least one alert other than the
        /// placeholder; recomputed in UpdateCanDeleteAll.
        /// </summary>
        public bool CanDeleteAll
        {
            get => _canDeleteAll;
            set => SetProperty(ref _canDeleteAll, value);
        }

        #endregion Public_Properties

        #region Constructors

        public AlertsPageViewModel()
        {
            RefreshDataCommand = new Command(ExecuteRefreshData, CanExecuteRefreshData);
            DeleteAlertsCommand = new Command(ExecuteDeleteAlerts);
        }

        #endregion Constructors

        #region Commands and Handlers

        public ICommand RefreshDataCommand { get; }
        /// <summary>
        /// Forces a network fetch of the user; exceptions go to ExceptionHandler because an async
        /// void method has no caller to catch them.
        /// </summary>
        private static async void ExecuteRefreshData()
        {
            try
            {
                await DataSyncManager.UpdateUser(CancellationToken.None, DataSourceOptions.NetworkOnly);
            }
            catch (Exception ex)
            {
                ExceptionHandler.Instance.SendInBackground(ex);
            }
        }
        private bool CanExecuteRefreshData()
        {
            return IsBusy != true;
        }

        public ICommand DeleteAlertsCommand { get; }
        /// <summary>
        /// Confirms with the user, stops refresh messages, deletes every listed alert and, on
        /// success, clears badges and reloads from the network.
        /// </summary>
        private async void ExecuteDeleteAlerts()
        {
            if (!CanDeleteAll)
                return;

            try
            {
                var proceed = await AlertAdapter.DisplayConfirmationAsync(string.Format(LocalizedStrings.ConfirmAlertsDeletion, AlertsList.Count), LocalizedStrings.Yes, LocalizedStrings.No);
                if (proceed)
                {
                    // Keeps refresh messages from starting local reloads while the delete and its
                    // network reload run.
                    MessagingCenter.Unsubscribe<string>(this, nameof(OnDataRefresh));
                    IsBusy = true;
                    HeadsUpDisplay.Instance.ShowLoadingMessage();
                    var response = await DeleteAlertsAsync(AlertsList, CancellationToken.None);
                    if (response.Successful)
                    {
                        // A fresh token cancels any load in flight so its results cannot overwrite
                        // the list loaded after the delete.
                        var token = ResetLoadingCancellationToken();
                        SetBadgeCount(0);
                        await LoadAlertsAsync(token, DataSourceOptions.NetworkOnly);
                    }

                    // Runs after both success and failure, so the loading message is gone before
                    // any error dialog appears.
                    HeadsUpDisplay.Instance.Hide();
                    IsBusy = false;

                    if (!response.Successful)
                    {
                        // The server message is used unless it is null, empty or whitespace; then
                        // the generic error text is shown.
                        await AlertAdapter.DisplayAlertAsync(
                            !string.IsNullOrWhiteSpace(response.Message)
                                ? response.Message
                                : LocalizedStrings.AnUnknownErrorOccurred,
                            LocalizedStrings.Dismiss,
                            LocalizedStrings.Error);
                    }
                }
            }
            catch (Exception e)
            {
                // An exception skips the lines above, so the overlay and busy flag are reset here
                // as well.
                HeadsUpDisplay.Instance.Hide();
                IsBusy = false;
                ExceptionHandler.Instance.SendInBackground(e);
            }
            finally
            {
                // The early return for CanDeleteAll sits before the try, so that case does not
                // reach this line.
                MessagingCenter.Subscribe<string>(this, nameof(OnDataRefresh), OnDataRefresh);
            }
        }

        /// <summary>
        /// Starts a local-only load on the thread pool with a fresh token; the lambda discards the
        /// inner task, so the returned Task completes once the load has started, not when it ends.
        /// </summary>
        private Task LoadAlertsAsync()
        {
            var token = ResetLoadingCancellationToken();
            return Task.Run(() => { LoadAlertsAsync(token); }, token);
        }

        /// <summary>
        /// Cancelling and disposing the old source first means at most one source exists at a time.
        /// </summary>
        private CancellationToken ResetLoadingCancellationToken()
        {
            CancelLoad();
            _loadAlertsTokenSource = new CancellationTokenSource();

            return _loadAlertsTokenSource.Token;
        }

        private void CancelLoad()
        {
            if (_loadAlertsTokenSource != null)
            {
                _loadAlertsTokenSource.Cancel();
                _loadAlertsTokenSource.Dispose();
                _loadAlertsTokenSource = null;
            }
        }

        private async Task LoadAlertsAsync(CancellationToken token, DataSourceOptions dataSourceOptions = DataSourceOptions.LocalOnly)
        {
            try
            {
                Task tMarkAsRead = null;

                UpdateUI(isBusy: true);

                await DataSyncManager.GetUserAsync(token, dataSourceOptions);
                var user = DataCache.Instance.User;
                // The fetch is awaited even when cancelled; checking afterwards stops a superseded
                // load from replacing the list, while still clearing busy.
                if (token.IsCancellationRequested)
                {
                    UpdateUI(false);
                    return;
                }

                // A null user, null alerts or an empty array all show the placeholder.
                if (user?.Alerts == null || user.Alerts.Length == 0)
                {
                    UpdateUI(false, new[] { Alert.NoAlerts });
                    return;
                }

                // Drops null alerts, alerts with a null or empty AlertId, and any whose AlertId
                // contains an underscore: "42" is kept, "42_1" is dropped.
                var alerts = user.Alerts.Where(al => !string.IsNullOrEmpty(al?.AlertId) && !al.AlertId.Contains('_')).ToArray();
                var unreadAlerts = alerts.Where(al => !al.Read).ToArray();
                // Marking as read starts before the list is shown and is awaited only afterwards;
                // it uses CancellationToken.None, so cancelling this load does not stop it.
                if (unreadAlerts.Any())
                {
                    tMarkAsRead = MarkAlertsAsRead(unreadAlerts, CancellationToken.None);
                }

                if (token.IsCancellationRequested)
                {
                    UpdateUI(false);
                    return;
                }

                // Filtering can empty the list even when user.Alerts was not empty, so the
                // placeholder is applied again here.
                if (!alerts.Any())
                {
                    alerts = new[] {Alert.NoAlerts};
                }

                UpdateUI(false, alerts);

                if (tMarkAsRead != null)
                {
                    await tMarkAsRead;
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.Instance.SendInBackground(e);
            }
        }

        /// <summary>
        /// Posts to the main thread because bound state changes; a null alerts argument keeps the
        /// current list and only updates the busy state.
        /// </summary>
        private void UpdateUI(bool isBusy, System.Collections.Generic.IEnumerable<Alert> alerts = null)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (alerts != null)
                {
                    AlertsList.Reset(alerts);
                }

                IsBusy = isBusy;
                UpdateCanDeleteAll();
            });
        }

        private void UpdateCanDeleteAll()
        {
            // A list holding only the placeholder gives false.
            CanDeleteAll = !IsBusy && AlertsList.Count > 0 && AlertsList.Any(a => a != Alert.NoAlerts);
        }

        private static async Task<DataResponse> DeleteAlertsAsync(System.Collections.Generic.IEnumerable<Alert> alertsToDelete, CancellationToken token)
        {
            return await DataLayer.Instance.DeleteAlertsAsync(token, alertsToDelete.ToArray());
        }

        /// <summary>
        /// After the server call, clears badges and sends the refresh message, which reloads alerts
        /// through OnDataRefresh while the page is subscribed.
        /// </summary>
        private static async Task MarkAlertsAsRead(Alert[] unreadAlerts, CancellationToken token)
        {
            await DataLayer.Instance.SetAlertsAsRead(unreadAlerts, token);
            SetBadgeCount(0);

            MessagingCenter.Send("Updated", nameof(OnDataRefresh));
        }

        private static void SetBadgeCount(int alertCount)
        {
            SetAlertTabBadgeCount(alertCount);
            SetAppIconBadgeCount(alertCount);
        }

        /// <summary>
        /// Runs on the caller's thread; if no IDevice is registered, only App.NotificationNumber
        /// changes.
        /// </summary>
        private static void SetAlertTabBadgeCount(int alertCount)
        {
            App.NotificationNumber = alertCount;

            var device = DependencyService.Get<IDevice>();
            device?.SetNotificationCount(alertCount);
        }

        private static void SetAppIconBadgeCount(int alertCount)
        {
            // on Android at least, setting the badge may happen on a background thread, which can cause an exception
            var device = DependencyService.Get<IDevice>();
            // The service lookup happens on the calling thread, while the count is set on the main
            // thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                App.NotificationNumber = alertCount;
                device?.SetNotificationCount(alertCount);
            });
        }

        private void OnDataRefresh(string message = "")
        {
            // The returned task is discarded; the reload runs in the background.
            LoadAlertsAsync();
        }
        #endregion Commands and Handlers

        #region Public Methods

        public void OnAppearing()
        {
            LoadAlertsAsync();
            SetBadgeCount(0);

            MessagingCenter.Subscribe<string>(this, nameof(OnDataRefresh), OnDataRefresh);
        }

        public void OnDisappearing()
        {
            // On Android, leaving the page also calls FinishActivity on the platform device
            // service.
            if (Device.RuntimePlatform == Device.Android)
                DependencyService.Get<IDevice>().FinishActivity();

            MessagingCenter.Unsubscribe<string>(this, nameof(OnDataRefresh));
            CancelLoad();
        }

        #endregion Public Methods

        /// <summary>
        /// Unspecified and Local values are relabelled as UTC without shifting, then converted to
        /// local time and formatted with the current UI culture's full pattern; an Unspecified
        /// 12:00 on a UTC+2 device shows 14:00.
        /// </summary>
        public static string FormatDateTime(DateTime dt)
        {
            var culture = CultureInfo.CurrentUICulture;
            var dtUtc = dt.Kind == DateTimeKind.Utc ? dt : DateTime.SpecifyKind(dt, DateTimeKind.Utc);
            return dtUtc.ToLocalTime().ToString(culture.DateTimeFormat.FullDateTimePattern, culture);
        }

        #region IDisposable Support
        
        /// <summary>
        /// _disposedValue makes repeated calls do nothing; the only resource released is the
        /// pending load's token source.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    CancelLoad();
                }

                _disposedValue = true;
            }
        }

        /// <summary>
        /// With no finalizer, this is the only path into Dispose(bool).
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        #endregion
    }
}
