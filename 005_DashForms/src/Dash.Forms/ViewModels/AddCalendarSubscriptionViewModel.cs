/*
 * Checks a list of email addresses typed into one field and saves a calendar subscription for each
 * one through WebApi. ExecuteSave, bound through SaveCommand, splits the text. It rejects the
 * whole entry if any token fails IsValidEmailAddress or if no token remains. Otherwise it starts
 * all saves at once and waits for them together. Each save returns its own outcome as a tuple
 * instead of throwing, so one failure does not hide the others: failed addresses are listed in an
 * error alert, and if none failed the page is popped.
 */
using Dash.Common.Localization.Resources;
using Dash.Data;
using Dash.Util;
using Dash.Util.Helpers;
using System;
using System.Linq;
using System.Resources;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

using Xamarin.Forms;

namespace Dash.Forms.ViewModels
{
    public class AddCalendarSubscriptionViewModel : BaseViewModel
    {
        #region Private_Properties

        private readonly INavigation _navigation;
        private string _emailAddresses;

        #endregion Private_Properties

        #region Public_Properties

        public string EmailAddresses
        {
            // Never returns null, so the binding and the split in ExecuteSave see an empty string
            // when nothing has been entered.
            get => _emailAddresses ?? string.Empty;
            set => SetProperty(ref _emailAddresses, value);
        }

        public ICommand SaveCommand { get; }

        #endregion Public_Properties

        public AddCalendarSubscriptionViewModel(INavigation navigation)
        {
            _navigation = navigation;
            SaveCommand = new Command(ExecuteSave);
        }

        #region Private_Methods

        private async void ExecuteSave()
        {
            var emailAddressesToProcess = EmailAddresses?.Split(new[] { ';', ' ', ',' }, StringSplitOptions.RemoveEmptyEntries) ?? new string[0];

            // Each invalid token is added after a line break, so tokens bad and x@ become two
            // lines with a leading break; an empty result means every token passed.
            var emailAddressesWithoutRecipient = emailAddressesToProcess
                .Where(v => !v.IsValidEmailAddress())
                .Aggregate(string.Empty, (a, b) => a + Environment.NewLine + b);

            string error = "";
            // Invalid addresses are reported before the empty-field case, and either error stops
            // the save before any network call.
            if (!string.IsNullOrEmpty(emailAddressesWithoutRecipient))
            {
                error = string.Format(LocalizedStrings.InvalidEmailAddressFormat, emailAddressesWithoutRecipient);
            }
            else if (emailAddressesToProcess.Length == 0)
            {
                error = string.Format(LocalizedStrings.FieldIsRequiredFormat, LocalizedStrings.EmailAddresses);
            }

            if (!string.IsNullOrWhiteSpace(error))
            {
                await AlertAdapter.DisplayAlertAsync(error, LocalizedStrings.Dismiss, LocalizedStrings.Error);
                return;
            }

            Helpers.HeadsUpDisplay.Instance.ShowLoadingMessage();
            // All saves run at the same time; because each call catches its own exceptions,
            // WhenAll ends with one result per address instead of faulting.
            var subscriptionSaveResults = await Task.WhenAll(emailAddressesToProcess.Select(e => SaveCalendarSubscriptionSettingAsync(e, CancellationToken.None)));
            var failures = subscriptionSaveResults
                .Where(r => !r.success)
                .Select(r => r.email)
                .Aggregate(string.Empty, (a, b) => a + Environment.NewLine + b);
            Helpers.HeadsUpDisplay.Instance.Hide();

            if (!string.IsNullOrEmpty(failures))
            {
                await AlertAdapter.DisplayAlertAsync(
                    string.Format(LocalizedStrings.AnUnknownErrorOccurred, failures),
                    LocalizedStrings.Dismiss,
                    LocalizedStrings.Error
                );
                return;
            }
            await _navigation.PopAsync();
        }

        /// <summary>
        /// Returns the address paired with the API's boolean, and any exception is sent to
        /// ExceptionHandler and becomes false, so the caller can list that address as failed. The
        /// analytics event is recorded whenever the call returns without throwing, whether it
        /// reported success or not.
        /// </summary>
        private static async Task<(string email, bool success)> SaveCalendarSubscriptionSettingAsync(string email, CancellationToken token)
        {
            try
            {
                var success = await WebApi.Instance.SaveCalendarSubscriptionSetting(email, token);
                AnalyticsTracker.Instance.TrackEvent("calendar_subscription_created");

                return (email, success);
            }
            catch (Exception ex)
            {
                ExceptionHandler.Instance.SendInBackground(ex);
            }

            return (email, false);
        }

        #endregion Private_Methods
    }
}
