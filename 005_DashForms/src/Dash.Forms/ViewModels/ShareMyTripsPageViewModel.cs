/*
 * Drives the page that creates a new trip share or edits an existing one. When built with an
 * existing share, the page shows only that share's trip, and saving changes its alert setting.
 * Otherwise it lists the cached non-personal trips, and saving validates the typed addresses and
 * creates a share. SaveTripShareAsync is the single entry point: it guards on IsBusy, shows the
 * loading overlay, picks the update or create path by whether _sharedTrip is set, and hides the
 * overlay when either path finishes. Both paths reload the user from the network and pop the page
 * on success, and they report exceptions in the background instead of rethrowing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dash.Common.Localization.Resources;
using Dash.Data;
using Dash.Data.Models.Dto;
using Dash.Data.Models.Interfaces;
using Dash.Data.Models.Post;
using Dash.Forms.Helpers;
using Dash.Util;
using Dash.Util.Helpers;
using Xamarin.Forms;

namespace Dash.Forms.ViewModels
{
    public class ShareMyTripsPageViewModel : BaseViewModel
    {
        private readonly INavigation _navigation;
        private readonly ITripShare _sharedTrip;
        /// <summary>
        /// Cached non-personal trips, filled only when no existing share was given; ShareTripAsync
        /// maps the picker's selected label back to one of these by title.
        /// </summary>
        private List<Trip> _trips;

        private string _emailAddresses;
        public string EmailAddresses
        {
            get => _emailAddresses;
            set => SetProperty(ref _emailAddresses, value);
        }

        private bool _shareAlerts;
        public bool ShareAlerts
        {
            get => _shareAlerts;
            set => SetProperty(ref _shareAlerts, value);
        }

        /// <summary>
        /// Labels shown in the trip picker. SelectedValue holds the chosen label, not a trip
        /// object, so the create path has to match it back against _trips.
        /// </summary>
        public ObservableRangeCollection<string> ShareableTrips { get; } = new ObservableRangeCollection<string>();

        private string _selectedValue;
        public string SelectedValue
        {
            get => _selectedValue;
            set => SetProperty(ref _selectedValue, value);
        }


        public ShareMyTripsPageViewModel(INavigation navigation)
        {
            _navigation = navigation;

            GetTrips();
        }

        /// <summary>
        /// The chained constructor has already run GetTrips while _sharedTrip was still null.
        /// Calling it again once the share is set replaces the picker contents with the shared
        /// trip's name alone.
        /// </summary>
        public ShareMyTripsPageViewModel(ITripShare sharedTrip, INavigation navigation) : this(navigation)
        {
            _sharedTrip = sharedTrip;
            ShareAlerts = sharedTrip.ShareAlerts;
            EmailAddresses = sharedTrip.Email;
            GetTrips();
        }

        public async Task SaveTripShareAsync()
        {
            if (IsBusy)
            {
                return;
            }

            try
            {
                IsBusy = true;
                HeadsUpDisplay.Instance.ShowLoadingMessage();

                var cts = new CancellationTokenSource();
                if (_sharedTrip is object)
                {
                    await UpdateTripShareAsync(cts.Token);
                    return;
                }

                await ShareTripAsync(cts.Token);
            }
            finally
            {
                HeadsUpDisplay.Instance.Hide();
                IsBusy = false;
            }
        }

        /// <summary>
        /// Sends the new alert setting for the existing share. message starts as the generic error
        /// text and is replaced by the server reply. If SharedId is not a GUID, no request is sent,
        /// yet the page still syncs, closes and shows that generic error. When the confirmation is
        /// cancelled, nothing after it runs and the page stays open. The analytics event is
        /// recorded in every case, including cancel and failure.
        /// </summary>
        private async Task UpdateTripShareAsync(CancellationToken cancellationToken)
        {
            try
            {
                var message = LocalizedStrings.AnUnknownErrorOccurred;
                var shouldUpdateSharedTrip = true;
                if (_sharedTrip is object &&
                    Guid.TryParse(_sharedTrip.SharedId, out var sharedId))
                {
                    //if user isn't sharing alerts, alert him of the impact of this choice
                    if (!ShareAlerts && _sharedTrip.Status == "SharedTripsWithMe")
                    {
                        // Fills the warning's {tripName} placeholder with the shared trip name in
                        // parentheses and a leading space, or with nothing so the placeholder
                        // simply disappears.
                        var tripName = !string.IsNullOrEmpty(_sharedTrip.TripName)
                            ? $" ({_sharedTrip.TripNameShared})"
                            : string.Empty;
                        var warningMessage = LocalizedStrings.DisableSharedAlertsWarningFormat.Replace("{firstName}", _sharedTrip.FirstName)
                            .Replace("{lastName}", _sharedTrip.LastName)
                            .Replace("{tripName}", tripName);


                        //hide 'loading completely' to show popup
                        HeadsUpDisplay.Instance.Hide();
                        // The answer controls everything below: false skips the request, the user
                        // reload, the navigation and the alert.
                        shouldUpdateSharedTrip = await AlertAdapter.DisplayConfirmationAsync(warningMessage, LocalizedStrings.OK, LocalizedStrings.Cancel);

                        //show message again
                        HeadsUpDisplay.Instance.ShowLoadingMessage();
                    }

                    if (shouldUpdateSharedTrip)
                    {
                        var request = new UpdateShareRequest(sharedId, ShareAlerts);
                        message = await DataLayer.Instance.UpdateShareAsync(request, cancellationToken);
                    }
                }

                if (shouldUpdateSharedTrip)
                {
                    // The user record is reloaded from the network before the page is popped, so
                    // whatever reads the cached user afterwards includes the edited share.
                    await DataSyncManager.UpdateUser(cancellationToken, DataSourceOptions.NetworkThenCache);

                    HeadsUpDisplay.Instance.Hide();

                    //go back to SharedTripsList
                    await _navigation.PopAsync();

                    //only check on error
                    if (!string.IsNullOrEmpty(message))
                    {
                        await AlertAdapter.DisplayAlertAsync(message);
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are reported and swallowed; the caller's finally block still hides the
                // overlay and clears IsBusy.
                ExceptionHandler.Instance.SendInBackground(e);
                return;
            }
            finally
            {
                AnalyticsTracker.Instance.TrackEvent("trip_share_updated");
            }
        }

        /// <summary>
        /// Creates a share for the selected trip. Invalid input ends here, after
        /// ValidateEmailAddresses has already shown its own error. The server reply is shown as an
        /// alert whether or not it equals the success text. Only on that exact match (case ignored)
        /// is the user reloaded and the page popped first.
        /// </summary>
        private async Task ShareTripAsync(CancellationToken cancellationToken)
        {
            try
            {
                string validatedEmailAddresses = await ValidateEmailAddresses();
                if (!string.IsNullOrEmpty(validatedEmailAddresses))
                {
                    // Compares the picker label ordinally with each trip's title-plus-date. The
                    // leading all-trips label matches no trip, so TripId goes out as an empty
                    // string.
                    var matchingTrip = _trips.FirstOrDefault(t => string.Equals(t.TripTitlePlusDate, SelectedValue, StringComparison.Ordinal));
                    var model = new ShareTrip
                    {
                        Email = validatedEmailAddresses,
                        TripId = matchingTrip?.TripId ?? string.Empty,
                        ShareAlerts = ShareAlerts
                    };

                    var response = await DataLayer.Instance.ShareNewTrip(model, cancellationToken);

                    if (cancellationToken.IsCancellationRequested)
                    {
                        IsBusy = false;
                        return;
                    }

                    if (string.Equals(response, LocalizedStrings.SuccessfullySharedTrip, StringComparison.OrdinalIgnoreCase))
                    {
                        await DataSyncManager.UpdateUser(cancellationToken, DataSourceOptions.NetworkThenCache);

                        HeadsUpDisplay.Instance.Hide();

                        //go back to SharedTripsList
                        await _navigation.PopAsync();
                    }

                    HeadsUpDisplay.Instance.Hide();
                    await AlertAdapter.DisplayAlertAsync(response);
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.Instance.SendInBackground(e);
                return;
            }
            finally
            {
                AnalyticsTracker.Instance.TrackEvent("trip_share_created");
            }
        }

        private async Task<string> ValidateEmailAddresses()
        {
            var message = string.Empty;
            var validatedEmailAddresses = string.Empty;
            var emailArray = new string[] { };
            if (string.IsNullOrEmpty(EmailAddresses))
            {
                message = string.Format(LocalizedStrings.FieldIsRequiredFormat, LocalizedStrings.EmailAddresses);
            }
            else
            {
                emailArray = EmailAddresses.Split(new char[0], StringSplitOptions.RemoveEmptyEntries);

                foreach (var email in emailArray)
                {
                    if (!email.IsValidEmailAddress())
                    {
                        message = string.Format(LocalizedStrings.InvalidEmailAddressFormat, email);
                        break;
                    }
                }
            }


            if (!string.IsNullOrEmpty(message))
            {
                // The loading overlay is still up from SaveTripShareAsync, so it is hidden here to
                // let the error alert be seen.
                HeadsUpDisplay.Instance.Hide();
                await AlertAdapter.DisplayAlertAsync(message, LocalizedStrings.Dismiss, LocalizedStrings.Error);
            }
            else
            {
                validatedEmailAddresses = EmailAddresses;
                if (emailArray.Length > 1)
                {
                    //semicolon is required as list parameter
                    validatedEmailAddresses = validatedEmailAddresses.Trim().Replace(" ", ";");
                }
            }

            return validatedEmailAddresses;
        }

        /// <summary>
        /// Builds the picker labels. For an existing share this is just its trip name. Otherwise it
        /// is an all-trips entry followed by each cached non-personal trip's title-plus-date, and
        /// missing cache data gives an empty trip list. The bound collection and the default
        /// selection, the first label, are updated on the main thread.
        /// </summary>
        private void GetTrips()
        {
            var shareableTrips = new List<string>() { LocalizedStrings.AllTrips };
            if (_sharedTrip is object)
            {
                shareableTrips = new List<string>() { _sharedTrip.TripNameShared };
            }
            else
            {
                _trips = DataCache.Instance.Trips?.Trips?.Where(t => !t.IsPersonal)?.ToList() ?? new List<Trip>();
                shareableTrips.AddRange(_trips.Select(t => t.TripTitlePlusDate));
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                ShareableTrips.Reset(shareableTrips);
                SelectedValue = shareableTrips.FirstOrDefault();
            });
        }
    }
}
