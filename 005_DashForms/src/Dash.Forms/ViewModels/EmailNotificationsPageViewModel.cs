/*
 * Fetches the user's email notification settings on a background task, marks each one toggleable,
 * and shows them in a bindable list; when there are none, it sets NoDataVisibility instead. The
 * constructor creates _loadEmailSettingsCts before starting the task. OnDisappearing cancels,
 * disposes and clears that source.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dash.Common.Localization.Resources;
using Dash.Data;
using Dash.Data.Models.Dto;
using Xamarin.Forms;

namespace Dash.Forms.ViewModels
{
    public sealed class EmailNotificationsPageViewModel : BaseViewModel, IDisposable
    {
        private CancellationTokenSource _loadEmailSettingsCts;

        private bool _noDataVisibility;

        public ObservableRangeCollection<EmailNotificationSetting> EmailSettingsList { get; } = new ObservableRangeCollection<EmailNotificationSetting>();

        public EmailNotificationsPageViewModel()
        {
            _loadEmailSettingsCts = new CancellationTokenSource();
            // The source is assigned before the task starts, so the fetch reads an existing token
            // field.
            Task.Run(async () => await GetEmailNotificationSettingsAsync());
        }

        public bool NoDataVisibility
        {
            get => _noDataVisibility;
            set
            {
                SetProperty(ref _noDataVisibility, value);
            }
        }

        private async Task GetEmailNotificationSettingsAsync()
        {
            IsBusy = true;
            // Skips the fetch if the page has already disappeared before the task got this far.
            if (_loadEmailSettingsCts.IsCancellationRequested)
            {
                IsBusy = false;
                return;
            }

            EmailNotificationSettingsResponse notificationsSettingsResponse = await DataLayer.GetEmailNotificationSettings(_loadEmailSettingsCts.Token);
            // response is true whenever a settings list came back, even an empty one;
            // hasEmailSettings also needs at least one entry. An empty list gives NoDataVisibility
            // true with no alert; a null reply gives both NoDataVisibility and the error alert.
            bool response = notificationsSettingsResponse?.Settings != null;
            bool hasEmailSettings = response && notificationsSettingsResponse.Settings.Any();
            if (hasEmailSettings)
            {
                foreach (EmailNotificationSetting setting in notificationsSettingsResponse.Settings)
                {
                    setting.IsToggleable = true;
                }
                // Reset is marshalled to the main thread because this method runs on a pool thread
                // and the collection is bound to the UI.
                Device.BeginInvokeOnMainThread(() => { EmailSettingsList.Reset(notificationsSettingsResponse.Settings); });
            }
            // Set after every completed fetch, so a later fetch with settings hides the no-data
            // view again.
            NoDataVisibility = !hasEmailSettings;

            if (!response)
            {
                await AlertAdapter.DisplayAlertAsync(LocalizedStrings.AnUnknownErrorOccurred, LocalizedStrings.Dismiss, LocalizedStrings.Error);
            }
            IsBusy = false;
        }

        internal void OnDisappearing()
        {
            if (_loadEmailSettingsCts != null)
            {
                _loadEmailSettingsCts.Cancel();
                _loadEmailSettingsCts.Dispose();
                _loadEmailSettingsCts = null;
            }
        }

        private bool _disposedValue;

        /// <summary>
        /// Releases the source only if OnDisappearing has not already cleared it; _disposedValue
        /// makes a second call a no-op.
        /// </summary>
        void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    _loadEmailSettingsCts?.Dispose();
                }

                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }
}
