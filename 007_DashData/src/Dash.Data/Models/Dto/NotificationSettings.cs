/*
 * Models a push or email notification toggle that saves itself. Setting Enabled on a toggleable
 * instance updates the field at once and starts an unawaited server call through the subclass's
 * EditSettingAsync. The field is rolled back when the shared token is cancelled or the call fails
 * or throws. All instances share the static EditSettingsCts, and _isUpdating blocks further
 * toggles while a call is running.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Dash.Util.Helpers;
using Newtonsoft.Json;
using SQLiteNetExtensions.Attributes;

namespace Dash.Data.Models.Dto
{
    public class PushNotificationSetting : NotificationSetting
    {
        protected override async Task<bool> EditSettingAsync()
        {
            return await DataLayer.Instance.EditPushNotificationSettings(this, EditSettingsCts.Token);
        }
    }
    
    public class EmailNotificationSetting : NotificationSetting
    {
        protected override async Task<bool> EditSettingAsync()
        {
            return await DataLayer.Instance.EditEmailNotificationSettings(this, EditSettingsCts.Token);
        }
    }

    public abstract class NotificationSetting : BaseDto
    {
        [JsonIgnore]
        private bool _isUpdating;

        [JsonIgnore]
        public static CancellationTokenSource EditSettingsCts;
        
        #region Real Fields

        private bool _enabled;

        #endregion


        #region Methods

        private async Task UpdateSettingAsync()
        {
            // Runs after Enabled already holds the new value, so the value to restore is its
            // negation.
            var oldValue = !_enabled;

            try
            {
                _isUpdating = true;

                // A cancelled shared token reverts the value without calling the server.
                if (EditSettingsCts.IsCancellationRequested)
                {
                    SetProperty(ref _enabled, oldValue, nameof(Enabled));
                    _isUpdating = false;
                    return;
                }

                var success = await EditSettingAsync();

                if (!success)
                    SetProperty(ref _enabled, oldValue, nameof(Enabled));
            }
            catch (Exception)
            {
                SetProperty(ref _enabled, oldValue, nameof(Enabled));
            }
            finally
            {
                _isUpdating = false;
            }
        }

        protected abstract Task<bool> EditSettingAsync();

        #endregion


        #region Ignore Properties

        [ForeignKey(typeof(PushNotificationSettingsResponse))]
        [JsonIgnore]
        public int NotificationSettingsResponseId { get; set; }

        private bool _isToggleable;
        [SQLite.Ignore]
        [JsonIgnore]
        public bool IsToggleable
        {
            // Only readable inside the class. While it is false, Enabled changes stay local and
            // start no server call.
            private get => _isToggleable;
            set => SetProperty(ref _isToggleable, value);
        }

        #endregion
        
        #region Properties

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("title")] 
        [SQLite.Ignore]
        public string Title { get; set; }

        [JsonProperty("enabled")]
        public bool Enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value || _isUpdating)
                {
                    // Raising the event without a change lets a bound switch re-read the stored
                    // value and snap back to it.
                    OnPropertyChanged(nameof(Enabled));
                    return;
                }

                SetProperty(ref _enabled, value);

                if (!IsToggleable)
                    return;

                // Fire-and-forget: any rollback inside UpdateSettingAsync is reported through
                // PropertyChanged.
                _ = UpdateSettingAsync();
            }
        }

        public string DisplayTitle => Localizer.Instance.Translate(Title);

        #endregion
    }
}
