/*
 * Loads the current user's phone numbers into a bindable list for a contact page, and sends
 * free-text feedback typed into Message. The constructor starts FillList at once with a token from
 * _loadContactsCts. OnDisappearing cancels and releases that source, so a load result that arrives
 * later is dropped instead of being written to PhoneList. SendCommentCommand runs
 * SendCommentAsync, which checks the text, shows a loading overlay during the feedback call, then
 * clears the text and shows the server's reply. MakePhoneCall is static and uses no instance
 * state, so a view can call it directly for a tapped number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Dash.Common.Localization.Resources;
using Dash.Data;
using Dash.Data.Models.Dto;
using Dash.Forms.Helpers;
using Dash.Forms.Views;
using Dash.Util;
using Xamarin.Forms;

namespace Dash.Forms.ViewModels
{
    public sealed class ContactPageViewModel : BaseViewModel, IDisposable
    {
        /// <summary>
        /// Starts empty, so the empty check in SendCommentAsync rejects a send before anything has
        /// been typed.
        /// </summary>
        private string _message = string.Empty;

        /// <summary>
        /// Set to null by CancelLoading, so later cancel and Dispose calls skip it.
        /// </summary>
        private CancellationTokenSource _loadContactsCts;
        public ObservableRangeCollection<PhoneNumber> PhoneList { get; } = new ObservableRangeCollection<PhoneNumber>();
        public ContactPageViewModel()
        {
            _loadContactsCts = new CancellationTokenSource();
            SendCommentCommand = new Command(SendCommentAsync);

            // FillList is async void, so the constructor returns before loading finishes, and
            // IsBusy stays true until the load completes or bails out.
            FillList(_loadContactsCts.Token);
        }

        public string Message
        {
            get { return _message; }
            // Raises the change notification so the bound editor also clears when SendCommentAsync
            // resets the text to empty.
            set { _message = value; OnPropertyChanged("Message"); }
        }

        public ICommand SendCommentCommand { get; }

        /// <summary>
        /// A failure from the web call is caught and replaced by the localized generic error text,
        /// so a failed send still ends in an alert showing that text.
        /// </summary>
        private async void SendCommentAsync()
        {
            if (string.IsNullOrEmpty(Message))
            {
                await AlertAdapter.DisplayAlertAsync(LocalizedStrings.MessageIsEmpty, "SendCommentAsync");
                return;
            }

            HeadsUpDisplay.Instance.ShowLoadingMessage();
            // Each send gets its own source, disposed in finally, so nothing outside this method
            // can cancel it.
            CancellationTokenSource cts = new CancellationTokenSource();
            string response;
            try
            {
                response = await WebApi.Instance.SendFeedbackAsync(Message, cts.Token);
            }
            catch (Exception e)
            {
                cts.Cancel();
                response = LocalizedStrings.AnUnknownErrorOccurred;
                ExceptionHandler.Instance.SendInBackground(e);
            }
            finally
            {
                cts.Dispose();
            }

            // A null or empty reply skips clearing Message and skips the analytics event, so the
            // typed text stays for another attempt.
            if (!string.IsNullOrEmpty(response))
            {
                // Hidden before the alert is awaited, so the overlay is gone while the user reads
                // the reply.
                HeadsUpDisplay.Instance.Hide();
                Message = string.Empty;
                await AlertAdapter.DisplayAlertAsync(response, "SendCommentAsync");
                AnalyticsTracker.Instance.TrackEvent("feedback_sent", null, null);
            }
            HeadsUpDisplay.Instance.Hide();
        }

        /// <summary>
        /// Does nothing for a null phone. Failures in dialing or tracking are reported in the
        /// background and not rethrown, so callers never see an exception from it.
        /// </summary>
        public static async Task MakePhoneCall(PhoneNumber phone)
        {
            try
            {
                if (phone != null)
                {
                    await ContactTravelAdvisorService.Instance.CallAsync(phone.Number);
                    AnalyticsTracker.Instance.TrackEvent("called_number", phone.Title, null);
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.Instance.SendInBackground(e);
            }
        }

        private async void FillList(CancellationToken cancellationToken)
        {
            IsBusy = true;
            User user = await DataLayer.Instance.GetUserAsync(cancellationToken);

            // Checking the token after the await discards a user that arrives after OnDisappearing
            // has cancelled the load.
            if (cancellationToken.IsCancellationRequested)
            {
                IsBusy = false;
                return;
            }

            // A missing user or a missing number array leaves PhoneList unchanged.
            PhoneNumber[] userPhones = user?.PhoneNumbers;
            if (userPhones == null)
            {
                IsBusy = false;
                return;
            }

            List<PhoneNumber> temporaryPhoneList = new List<PhoneNumber>();

            // Remove duplicate phone numbers
            foreach (PhoneNumber item in userPhones.ToList())
            {
                // Keeps the first entry for each title-and-number pair, in order; ("Office","1"),
                // ("Office","1"), ("Office","2") keeps two entries.
                PhoneNumber phone = temporaryPhoneList.FirstOrDefault(p => p.Title == item.Title && p.Number == item.Number);
                if (phone == null)
                {
                    temporaryPhoneList.Add(item);
                }
            }

            // Added after deduplication, so the support entry is always last, even if an identical
            // entry already exists.
            temporaryPhoneList.Add(new PhoneNumber { Title = LocalizedStrings.DashMobileTechnicalSupport, Number = user.SupportNumber, Hours = user.SupportHours });
            // Drops every entry titled "Dash Support" in any letter case, including the appended
            // entry if its localized title matches; "DASH SUPPORT" is removed, "Dash Support Line"
            // is kept.
            PhoneList.Reset(temporaryPhoneList.Where(p => !string.Equals(p.Title, "Dash Support", StringComparison.OrdinalIgnoreCase)));

            IsBusy = false;
        }

        internal void OnDisappearing()
        {
            CancelLoading();
        }

        private void CancelLoading()
        {
            if (_loadContactsCts != null)
            {
                // Cancelled before disposal so the pending load sees the request; nulling the
                // field makes repeat calls do nothing.
                _loadContactsCts.Cancel();
                _loadContactsCts.Dispose();
                _loadContactsCts = null;
            }
        }

        private bool _disposedValue;

        /// <summary>
        /// Releases the source only if CancelLoading has not already cleared it; _disposedValue
        /// makes a second call a no-op.
        /// </summary>
        void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    _loadContactsCts?.Dispose();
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
