/*
 * Fills the notification settings screen by merging two responses. Notification types supply the
 * titles and the order, and push settings supply each type's current value. Loading starts on a
 * thread-pool task in the constructor, using a token from a source that OnDisappearing cancels and
 * discards. Only types with a matching setting are listed.
 */
using Dash.Data;
using Dash.Data.Models.Dto;
using Dash.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;

namespace Dash.Forms.ViewModels
{
    public sealed class NotificationsPageViewModel : BaseViewModel, IDisposable
    {
        public ObservableRangeCollection<PushNotificationSetting> NotificationSettingsList { get; } = new ObservableRangeCollection<PushNotificationSetting>();
        private CancellationTokenSource _loadNotificationSettingsCts;
        public NotificationsPageViewModel()
        {
            // The source must exist before the background task reads its Token.
            _loadNotificationSettingsCts = new CancellationTokenSource();

            Task.Run(async () =>
            {
                await GetNotificationsSettingsAsync(_loadNotificationSettingsCts.Token);
            });
        }

        private async Task GetNotificationsSettingsAsync(CancellationToken token)
        {
            IsBusy = true;

            // Cancellation is checked only once, before fetching. When a cancelled request skips
            // this block, the list keeps its previous contents.
            if (!token.IsCancellationRequested)
            {
                var settingsList = new List<PushNotificationSetting>();

                var notificationsTypesResponse = await DataLayer.Instance.GetNotificationsTypes(token);
                // If either response, or its list, is null, the list is reset to empty.
                if (notificationsTypesResponse?.Types != null)
                {
                    var pushNotificationSettingsResponse = await DataLayer.Instance.GetPushNotificationSettings(token);

                    if (pushNotificationSettingsResponse?.Settings != null)
                    {
                        foreach (var type in notificationsTypesResponse.Types)
                        {
                            // The first setting whose Type matches is used. Example: with types
                            // [A, B] and settings [B], only B is shown, carrying B's title.
                            var setting = pushNotificationSettingsResponse.Settings.FirstOrDefault(s => s.Type == type.Type);
                            if (setting != null)
                            {
                                // The setting objects from the response are changed in place to
                                // carry the display title and the toggle flag.
                                setting.Title = type.Title;
                                setting.IsToggleable = true;
                                settingsList.Add(setting);
                            }
                        }
                    }
                }

                NotificationSettingsList.Reset(settingsList);
            }

            IsBusy = false;
        }

        internal void OnDisappearing()
        {
            if (_loadNotificationSettingsCts != null)
            {
                _loadNotificationSettingsCts.Cancel();
                _loadNotificationSettingsCts.Dispose();
                // Nulling the field lets Dispose and later calls skip the already-disposed source.
                _loadNotificationSettingsCts = null;
            }
        }

        bool _disposedValue = false; // To detect redundant calls

        /// <summary>
        /// Only the first call does any work. A source still present at disposal is disposed
        /// without being cancelled first.
        /// </summary>
        void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    _loadNotificationSettingsCts?.Dispose();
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
