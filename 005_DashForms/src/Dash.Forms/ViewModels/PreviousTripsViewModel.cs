/*
 * Shows one user's previous trips, backed by a shared per-user list in DataCache. The constructor
 * starts a load on the thread pool. The load reuses the cached trips unless the user has none or
 * the oldest entry has expired, and in that case it fetches new ones and replaces that user's
 * entries. Results go into TripsList on the main thread. OnDisappearing cancels the token used by
 * the fetch, and tapping a trip pushes its detail page.
 */
using System.Linq;
using System.Windows.Input;
using System.Threading.Tasks;
using Dash.Data;
using Dash.Data.Models.Dto;
using Dash.Forms.Views;
using Xamarin.Forms;
using Dash.Util;
using System.Threading;
using Dash.Common.Localization.Resources;
using System;
using Dash.Data.Models.Interfaces;

namespace Dash.Forms.ViewModels
{
    public sealed class PreviousTripsViewModel : BaseViewModel, IDisposable
    {
        public ObservableRangeCollection<ITrip> TripsList { get; } = new ObservableRangeCollection<ITrip>();
        public PreviousTripsViewModel(INavigation navigation, string userId)
        {
            _navigation = navigation;
            _userId = userId;
            _loadPreviousTripsCts = new CancellationTokenSource();
            NavigateToDetailCommand = new Command(NavigateToDetailPage);

            // The token is also given to Task.Run, so a cancellation before the task starts stops
            // it from running at all.
            Task.Run(async () =>
              {
                  await LoadPreviousTripsAsync(_loadPreviousTripsCts.Token);
              }, _loadPreviousTripsCts.Token);
        }

        private readonly INavigation _navigation;
        private readonly string _userId;
        private CancellationTokenSource _loadPreviousTripsCts;
        public ICommand NavigateToDetailCommand { get; }

        /// <summary>
        /// This is async void because it is a Command handler. Parameters that are not ITrip are
        /// ignored.
        /// </summary>
        private async void NavigateToDetailPage(object sender)
        {
            if (sender is ITrip tripDetails)
            {
                await Navigator.PushPageAsync(
                    _navigation,
                    new TripDetailPage(
                        LocalizedStrings.TripDetails,
                        Navigator.TabIndex.AllTrips,
                        tripDetails));
            }
        }

        private async Task LoadPreviousTripsAsync(CancellationToken token)
        {
            IsBusy = true;
            try
            {
                if (DataCache.Instance.PreviousTrips == null)
                {
                    DataCache.Instance.PreviousTrips = new System.Collections.Generic.List<Data.Models.Dto.TripCollection>();
                }
                var previousTrips = DataCache.Instance.PreviousTrips.Where(x => x.UserId == _userId).ToArray();
                // Min is used so that a single stale entry for the user forces a new fetch.
                if (previousTrips.Length == 0 || DataCache.HasExpired(DataCache.Duration.PreviousTrips, previousTrips.Min(t => t.LastUpdate)))
                {
                    var previousTripsResponse = await DataLayer.GetSummariesPreviousTripsAsync(token, _userId);

                    // A cancelled fetch returns before touching the cache, so a late response is
                    // never stored.
                    if (token.IsCancellationRequested)
                    {
                        return;
                    }

                    if (previousTripsResponse != null)
                    {
                        // Tags the response so the per-user filters above and below can find it.
                        previousTripsResponse.UserId = _userId;

                        // Removes all old entries for this user, so the cache keeps one collection
                        // per user.
                        if (previousTrips.Length != 0)
                        {
                            foreach (var previousTrip in previousTrips)
                            {
                                DataCache.Instance.PreviousTrips.Remove(previousTrip);
                            }
                        }

                        DataCache.Instance.PreviousTrips.Add(previousTripsResponse);
                    }
                }
                // If the fetch returned null, the old entries were kept, so the first of them is
                // shown.
                var tripsResponse = DataCache.Instance.PreviousTrips?.FirstOrDefault(x => x.UserId == _userId);
                var previousTripsToDisplay = tripsResponse?.Trips?.Cast<ITrip>().ToArray() ?? new ITrip[] { };

                // An empty result leaves whatever TripsList already shows.
                if (TripsList != null && previousTripsToDisplay.Any())
                {
                    // Marshalled to the main thread because this method runs on a background task.
                    Device.BeginInvokeOnMainThread(() => { TripsList.Reset(previousTripsToDisplay); });


                }
            }
            catch(Exception ex)
            {
                // Adds the user ID to the exception data, so the report shows whose load failed.
                ex.Data.Add("User ID", _userId);
                ExceptionHandler.Instance.SendInBackground(ex);
            }

            IsBusy = false;
        }
        public void OnDisappearing()
        {
            if (_loadPreviousTripsCts != null)
            {
                _loadPreviousTripsCts.Cancel();
                _loadPreviousTripsCts.Dispose();
                // Nulling the field lets Dispose and later calls skip the already-disposed source.
                _loadPreviousTripsCts = null;
            }
        }

        bool _disposedValue = false; // To detect redundant calls

        void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    _loadPreviousTripsCts?.Dispose();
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
