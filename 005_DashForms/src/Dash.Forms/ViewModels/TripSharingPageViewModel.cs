/*
 * Builds the trip sharing page's data from the user's shared trips held in DataCache, and
 * UpdateShareGrouping sorts them into headed groups in a fixed status order, a flat list and the
 * list of incoming requests. A load shows the cached user first, calls DataSyncManager.UpdateUser
 * and then regroups from the cache again, so every path reads shares only through
 * DataCache.Instance.User. Deleting a share or answering a request goes through DataLayer, then
 * forces a server refresh of the user and regroups. IsBusy guards the load and answer calls, and
 * the token source kept between loads lets OnDisappearing or Dispose stop a running load from
 * regrouping.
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
using Dash.Data.Models.Interfaces;
using Dash.Forms.Helpers;
using Dash.Util;
using Xamarin.Forms;
using TripSharing = Dash.Util.Values.Strings.TripSharing;

namespace Dash.Forms.ViewModels
{
    public sealed class TripSharingPageViewModel : BaseViewModel, IDisposable
    {
        /// <summary>
        /// The share statuses in the order their groups are shown, with their headings.
        /// </summary>
        private static readonly (string Status, Func<string> Heading, bool ShowWhenEmpty)[] _groupOrder =
        {
            (TripSharing.RequestingSharedTripsWithMeKey, () => LocalizedStrings.TripShareStatus_RequestingToShare, false),
            (TripSharing.SharedTripsWithMeKey, () => LocalizedStrings.TripShareStatus_SharingTripsWithMe, true),
            (TripSharing.ViewingMySharedTripsKey, () => LocalizedStrings.TripShareStatus_ViewingMyTrips, true),
            (TripSharing.PendingViewingMySharedTripsKey, () => LocalizedStrings.TripShareStatus_PendingResponse, true),
            (TripSharing.RejectedViewingMySharedTripsKey, () => LocalizedStrings.TripShareStatus_DeclinedMyInvitation, false),
        };

        /// <summary>
        /// Token source of the current load, replaced on each load; CancelLoading cancels it,
        /// disposes it and leaves it null.
        /// </summary>
        private CancellationTokenSource _loadSharesCts;
        /// <summary>
        /// Starts as an empty array, so bindings see an empty list and not null before the first
        /// grouping.
        /// </summary>
        private IReadOnlyList<ITripShare> _requestingSharedTripsWithMe = new ITripShare[0];
        private bool _disposedValue;

        /// <summary>
        /// Each group's key is a localized heading, and a group may hold a single placeholder share
        /// that has only its Status set.
        /// </summary>
        public ObservableRangeCollection<ObservableGrouping<string, SharedTrip>> ShareGrouping { get; }
            = new ObservableRangeCollection<ObservableGrouping<string, SharedTrip>>();

        /// <summary>
        /// Holds every non-null share in the order SharedTrips gives, whatever its status or
        /// HasData.
        /// </summary>
        public ObservableRangeCollection<SharedTrip> ShareList { get; } = new ObservableRangeCollection<SharedTrip>();

        /// <summary>
        /// The people asking to share their trips with the user; they wait for an accept or a decline.
        /// </summary>
        public IReadOnlyList<ITripShare> RequestingSharedTripsWithMe
        {
            get => _requestingSharedTripsWithMe;
            private set => SetProperty(ref _requestingSharedTripsWithMe, value);
        }

        public ICommand RefreshCommand { get; }

        public ICommand AcceptShareRequestCommand { get; }

        public ICommand DeclineShareRequestCommand { get; }

        public TripSharingPageViewModel()
        {
            RefreshCommand = new Command(ExecuteRefresh);
            AcceptShareRequestCommand = new Command(ExecuteAcceptShareRequest);
            DeclineShareRequestCommand = new Command(ExecuteDeclineShareRequest);

            // Fills the page from the cached user at once, with no server call; when there is no
            // user, only the groups that show when empty appear.
            UpdateShareGrouping(DataCache.Instance.User?.SharedTrips);
        }

        async void ExecuteRefresh()
        {
            await LoadTripSharesAsync(true);
        }

        async void ExecuteAcceptShareRequest(object parameter)
        {
            // A parameter that is not an ITripShare becomes null, and the null check in
            // RespondToShareRequestAsync drops it.
            await RespondToShareRequestAsync(parameter as ITripShare, true);
        }

        async void ExecuteDeclineShareRequest(object parameter)
        {
            if (!(parameter is ITripShare shareRequest))
            {
                return;
            }

            // Only a Yes answer sends the decline; accepting needs no confirmation.
            bool decline = await AlertAdapter.DisplayConfirmationAsync(LocalizedStrings.TripSharingDeclineConfirmation, LocalizedStrings.Yes, LocalizedStrings.No);
            if (decline)
            {
                await RespondToShareRequestAsync(shareRequest, false);
            }
        }

        /// <summary>
        /// Shows the user's trip shares, then refreshes them from the data layer (from the server when forced).
        /// </summary>
        public async Task LoadTripSharesAsync(bool forceRefresh)
        {
            // If a load or an answer is already running, this call does nothing, so a second
            // refresh is not queued.
            if (IsBusy)
            {
                return;
            }

            try
            {
                IsBusy = true;
                // Cancels the token of any earlier load before making a new one, so only the
                // newest load regroups.
                CancelLoading();
                _loadSharesCts = new CancellationTokenSource();
                CancellationToken token = _loadSharesCts.Token;

                // Without forcing, the cached shares appear at once while the sync runs; a forced
                // refresh keeps the current lists until the sync ends.
                if (!forceRefresh)
                {
                    UpdateShareGrouping(DataCache.Instance.User?.SharedTrips);
                }

                await DataSyncManager.UpdateUser(token, forceRefresh ? DataSourceOptions.ForceServer : DataSourceOptions.Default);

                // A load that OnDisappearing or Dispose cancels during the sync leaves the lists
                // as they were.
                if (!token.IsCancellationRequested)
                {
                    UpdateShareGrouping(DataCache.Instance.User?.SharedTrips);
                }
            }
            catch (Exception ex)
            {
                // Errors are reported in the background and not shown to the user; the finally
                // block always clears IsBusy.
                ExceptionHandler.Instance.SendInBackground(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        public async Task DeleteSharedTrip(ITripShare sharedTrip, CancellationToken cancellationToken)
        {
            // Only a SharedTrip with a SharedId can be deleted; anything else returns before
            // IsBusy is touched.
            if (!(sharedTrip is SharedTrip share) || string.IsNullOrEmpty(share.SharedId))
            {
                return;
            }

            try
            {
                IsBusy = true;
                HeadsUpDisplay.Instance.ShowLoadingMessage();

                TextResponse response = await DataLayer.Instance.DeleteSharedTripAsync(share, cancellationToken);
                // On cancellation the server delete has still run, but the cache and the lists
                // stay unchanged; finally still hides the loading message.
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                if (!response.Success)
                {
                    // The loading message is hidden before the alert opens, and a failed response
                    // with no message shows the generic error text.
                    HeadsUpDisplay.Instance.Hide();
                    await AlertAdapter.DisplayAlertAsync(string.IsNullOrEmpty(response.Message) ? LocalizedStrings.AnUnknownErrorOccurred : response.Message);
                    return;
                }

                User user = DataCache.Instance.User;
                if (user?.SharedTrips != null)
                {
                    // Removes every share with the deleted SharedId from the cached user, so the
                    // lists change before the server refresh returns.
                    user.SharedTrips = user.SharedTrips.Where(st => st.SharedId != share.SharedId).ToArray();
                }

                UpdateShareGrouping(user?.SharedTrips);
                await DataSyncManager.UpdateUser(cancellationToken, DataSourceOptions.ForceServer);
                // Regroups again from whatever user the forced sync left in the cache.
                UpdateShareGrouping(DataCache.Instance.User?.SharedTrips);

                HeadsUpDisplay.Instance.Hide();
                await AlertAdapter.DisplayAlertAsync(LocalizedStrings.ShareDeleted);

                AnalyticsTracker.Instance.TrackEvent("trip_share_deleted");
            }
            catch (Exception ex)
            {
                ExceptionHandler.Instance.SendInBackground(ex);
            }
            finally
            {
                HeadsUpDisplay.Instance.Hide();
                IsBusy = false;
            }
        }

        async Task RespondToShareRequestAsync(ITripShare shareRequest, bool accepted)
        {
            // IsBusy is checked here, so a tap during a running load or another answer does
            // nothing.
            if (shareRequest == null || string.IsNullOrEmpty(shareRequest.SharedId) || IsBusy)
            {
                return;
            }

            try
            {
                IsBusy = true;
                HeadsUpDisplay.Instance.ShowLoadingMessage();

                // Passes no cancellation token, so leaving the page does not stop an answer once
                // it is sent.
                DataResponse response = await DataLayer.Instance.RespondToShareRequestAsync(shareRequest.SharedId, accepted, CancellationToken.None);
                if (!response.Successful)
                {
                    HeadsUpDisplay.Instance.Hide();
                    await AlertAdapter.DisplayAlertAsync(string.IsNullOrEmpty(response.Message) ? LocalizedStrings.AnUnknownErrorOccurred : response.Message);
                    return;
                }

                // The answer changes the share list and the More badge: read the user again
                await DataSyncManager.UpdateUser(CancellationToken.None, DataSourceOptions.ForceServer);
                UpdateShareGrouping(DataCache.Instance.User?.SharedTrips);

                AnalyticsTracker.Instance.TrackEvent(accepted ? "trip_share_request_accepted" : "trip_share_request_declined");
            }
            catch (Exception ex)
            {
                ExceptionHandler.Instance.SendInBackground(ex);
            }
            finally
            {
                HeadsUpDisplay.Instance.Hide();
                IsBusy = false;
            }
        }

        void UpdateShareGrouping(IEnumerable<SharedTrip> sharedTrips)
        {
            // Null entries are dropped, and a null collection becomes an empty list, which still
            // yields the three groups that show when empty.
            List<SharedTrip> shares = sharedTrips?.Where(st => st != null).ToList() ?? new List<SharedTrip>();
            var groups = new List<ObservableGrouping<string, SharedTrip>>();

            foreach (var (status, heading, showWhenEmpty) in _groupOrder)
            {
                // Status is matched ignoring case, shares without HasData are left out of the
                // groups, and each group is sorted by UserName.
                List<SharedTrip> sharesWithStatus = shares
                    .Where(st => string.Equals(st.Status, status, StringComparison.OrdinalIgnoreCase) && st.HasData)
                    .OrderBy(st => st.UserName)
                    .ToList();

                // Example: two SharedTripsWithMe shares, "Bo" and "Al", and nothing else give
                // three groups: sharing-with-me [Al, Bo], then viewing-my-trips and pending, each
                // holding one placeholder; the requesting and declined groups are skipped.
                if (sharesWithStatus.Count == 0)
                {
                    if (!showWhenEmpty)
                    {
                        continue;
                    }

                    // An empty share of this status shows the "no shares" line under the heading
                    sharesWithStatus.Add(new SharedTrip { Status = status });
                }

                // heading() runs on each update, so the heading text is read from LocalizedStrings
                // at that moment.
                groups.Add(new ObservableGrouping<string, SharedTrip>(heading(), sharesWithStatus));
            }

            // Unlike the groups, this list neither filters on HasData nor sorts, and it is set on
            // the calling thread.
            RequestingSharedTripsWithMe = shares
                .Where(st => string.Equals(st.Status, TripSharing.RequestingSharedTripsWithMeKey, StringComparison.OrdinalIgnoreCase))
                .ToList<ITripShare>();

            // The bound collections change only through the main thread, so these resets can land
            // after this method has returned.
            Device.BeginInvokeOnMainThread(() =>
            {
                ShareList.Reset(shares);
                ShareGrouping.Reset(groups);
            });
        }

        void CancelLoading()
        {
            // When no load has run, or the last one was already cancelled, this does nothing.
            if (_loadSharesCts != null)
            {
                _loadSharesCts.Cancel();
                _loadSharesCts.Dispose();
                _loadSharesCts = null;
            }
        }

        public void OnDisappearing()
        {
            // Leaving the page stops a running load from regrouping; a delete or an answer already
            // sent carries on.
            CancelLoading();
        }

        void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                // The token source is the only thing to clean up, and the flag makes later calls
                // do nothing.
                if (disposing)
                {
                    CancelLoading();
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
