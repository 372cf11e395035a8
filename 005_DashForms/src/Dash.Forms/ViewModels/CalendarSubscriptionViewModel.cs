/*
 * Loads the signed-in user's calendar subscription settings into a bound list, and lets the user
 * subscribe to their own calendar feed on iOS or delete a subscription after confirming. A refresh
 * fetches the settings from the data layer, then applies them on the main thread. It picks out the
 * current user's entry and replaces the list contents. Refresh and delete share one cancellation
 * token source. Each new request, and leaving the page, cancels the previous source before
 * anything else runs. A delete always ends by refreshing the list with the same token.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Dash.Common.Localization.Resources;
using Dash.Data;
using Dash.Data.Models;
using Dash.Data.Models.Dto;
using Dash.Forms.Helpers;
using Dash.Forms.Views;
using Dash.Util;
using Xamarin.Forms;

namespace Dash.Forms.ViewModels
{
    public sealed class CalendarSubscriptionViewModel : BaseViewModel
    {
        /// <summary>
        /// Replaced as a whole on each successful refresh. When the server returns no settings, it
        /// holds a single `CalendarSubscriptionSetting.Empty` row.
        /// </summary>
        public ObservableRangeCollection<CalendarSubscriptionSetting> Settings { get; } = new ObservableRangeCollection<CalendarSubscriptionSetting>();

        private readonly INavigation _navigation;
        private bool _isRefreshing;
        /// <summary>
        /// Shared by refresh and delete. `ResetToken` cancels it and swaps in a new one, so only
        /// the latest request keeps a live token. It stays null between `OnDisappearing` and the
        /// next reset.
        /// </summary>
        private CancellationTokenSource _tokenSource = new CancellationTokenSource();
        private string _emailAddress;
        private CalendarSubscriptionSetting _currentUserSubscription;

        public bool IsRefreshing { get => _isRefreshing; set => SetProperty(ref _isRefreshing, value); }

        public string EmailAddress { get => _emailAddress; set => SetProperty(ref _emailAddress, value); }

        public CalendarSubscriptionSetting CurrentUserSubscription
        {
            get => _currentUserSubscription;
            set
            {
                SetProperty(ref _currentUserSubscription, value);
                // `SubscribeIsVisible` is derived from this value, so it has to be re-announced or
                // bindings would keep the old visibility.
                OnPropertyChanged(nameof(SubscribeIsVisible));
            }
        }

        /// <summary>
        /// `ExecuteSubscribe` repeats this platform and null check, so invoking the command while
        /// the button is hidden does nothing.
        /// </summary>
        public bool SubscribeIsVisible => Device.RuntimePlatform == Device.iOS && CurrentUserSubscription != null;

        public ICommand RefreshCommand { get; }

        public ICommand SubscribeCommand { get; }

        public ICommand DeleteCommand { get; }

        public ICommand AddSharedCalendarSubscriptionsCommand { get; }

        public CalendarSubscriptionViewModel(INavigation navigation)
        {
            _navigation = navigation;
            RefreshCommand = new Command(ExecuteRefresh);
            SubscribeCommand = new Command(ExecuteSubscribe);
            DeleteCommand = new Command(ExecuteDelete);
            AddSharedCalendarSubscriptionsCommand = new Command(OpenAddSharedCalendarSubscriptions);
        }

        private async void OpenAddSharedCalendarSubscriptions(object parameter)
        {
            Page page = new AddCalendarSubscriptionPage(LocalizedStrings.CalendarSubscription_Add_PageTitle, Navigator.TabIndex.More);
            await Navigator.PushPageAsync(_navigation, page);
        }

        private async void ExecuteRefresh()
        {
            ResetToken();
            await RefreshCalendarSubscriptionSettingsAsync(_tokenSource.Token);
        }

        private async void ExecuteSubscribe()
        {
            if (CurrentUserSubscription == null || Device.RuntimePlatform != Device.iOS)
            {
                return;
            }

            bool launched;

            try
            {
                launched = await AppLauncher.TryLaunchApp(new Launchable(LocalizedStrings.SubscribeToMyCalendar, CurrentUserSubscription.WebcalUrl, string.Empty, CurrentUserSubscription.WebcalUrl, string.Empty));
            }
            catch (Exception exception)
            {
                launched = false;
                ExceptionHandler.Instance.SendInBackground(exception);
            }

            if (!launched)
            {
                await AlertAdapter.DisplayAlertAsync(LocalizedStrings.AnUnknownErrorOccurred, LocalizedStrings.Dismiss, LocalizedStrings.CalendarSubscription);
            }

            // Tracked whether or not the launch succeeded.
            AnalyticsTracker.Instance.TrackEvent("calendar_subscription_subscribed");
        }

        private async void ExecuteDelete(object parameter)
        {
            // Only a boxed `Guid` is accepted. Any other parameter, including null, is ignored.
            if (!(parameter is Guid uid))
            {
                return;
            }

            // Cancels any refresh or delete still running on the old token before this delete
            // starts.
            ResetToken();

            try
            {
                await DeleteCalendarSubscriptionSettingAsync(uid, _tokenSource.Token);
            }
            catch (Exception exception)
            {
                ExceptionHandler.Instance.SendInBackground(exception);
            }
        }

        private async Task RefreshCalendarSubscriptionSettingsAsync(CancellationToken token)
        {
            CalendarSubscriptionSettingsResponse notificationsSettingsResponse = await DataLayer.GetCalendarSubscriptionSettings(token);

            // A null response or null `CalendarSettings` is treated as a failure and shown as an
            // error alert. The list is left unchanged.
            if (notificationsSettingsResponse?.CalendarSettings != null)
            {
                // `Settings` and the bound properties are changed on the main thread, since the UI
                // observes them.
                Device.BeginInvokeOnMainThread(() =>
                {
                    IsRefreshing = true;

                    List<CalendarSubscriptionSetting> calendarSettings = notificationsSettingsResponse.CalendarSettings.ToList();
                    // The case-insensitive email match runs before the placeholder is added, so
                    // the placeholder can never become the current user's subscription.
                    CurrentUserSubscription = calendarSettings.FirstOrDefault(s => string.Equals(s.Email, DataCache.Instance?.User?.Email, StringComparison.OrdinalIgnoreCase));
                    // With zero settings, the list shows one `Empty` row rather than nothing.
                    if (calendarSettings.Count == 0)
                    {
                        calendarSettings.Add(CalendarSubscriptionSetting.Empty);
                    }
                    Settings.Reset(calendarSettings);

                    IsRefreshing = false;
                });
            }
            else
            {
                await AlertAdapter.DisplayAlertAsync(LocalizedStrings.AnUnknownErrorOccurred, LocalizedStrings.Dismiss, LocalizedStrings.Error);
                IsRefreshing = false;
            }

            // On the success path, this runs once the main-thread update has been queued, not once
            // it has finished.
            IsBusy = false;
        }

        private async Task<bool> DeleteCalendarSubscriptionSettingAsync(Guid uid, CancellationToken token)
        {
            // If the uid is no longer in the list, the confirmation text uses
            // `LocalizedStrings.Unknown` in place of an email.
            string email = Settings.FirstOrDefault(s => s.Uid == uid)?.Email ?? LocalizedStrings.Unknown;
            if (!await AlertAdapter.DisplayConfirmationAsync(string.Format(LocalizedStrings.CalendarSubscription_Delete_ConfirmationFormat, email), LocalizedStrings.OK, LocalizedStrings.Cancel, LocalizedStrings.Delete))
            {
                return false;
            }

            HeadsUpDisplay.Instance.ShowLoadingMessage();

            bool success = await WebApi.Instance.DeleteCalendarSubscriptionSetting(uid, token);
            AnalyticsTracker.Instance.TrackEvent("calendar_subscription_deleted");
            // The list is reloaded whether or not the delete succeeded, so it shows what the
            // server now holds.
            await RefreshCalendarSubscriptionSettingsAsync(token);

            HeadsUpDisplay.Instance.Hide();

            return success;
        }

        /// <summary>
        /// Sets the field to null after cancelling, so a second call is a no-op and the next
        /// `ResetToken` starts fresh.
        /// </summary>
        private void CancelToken()
        {
            if (_tokenSource == null)
            {
                return;
            }
            _tokenSource.Cancel();
            _tokenSource = null;
        }

        private void ResetToken()
        {
            CancelToken();
            _tokenSource = new CancellationTokenSource();
        }

        public async void OnAppearing()
        {
            // The loading message covers the whole first fetch, including the error alert on
            // failure.
            HeadsUpDisplay.Instance.ShowLoadingMessage();
            ResetToken();
            await RefreshCalendarSubscriptionSettingsAsync(_tokenSource.Token);
            HeadsUpDisplay.Instance.Hide();
        }

        public void OnDisappearing()
        {
            CancelToken();
        }
    }
}
