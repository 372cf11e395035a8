/*
 * Shows the details of one car rental or limo trip segment. The segment's dates, banner, badge and
 * footer rows are copied into bindable properties. A refresh re-syncs trips, finds the same
 * segment again by trip and segment id, and reloads from it only if it is still a car rental or
 * limo. A cancellation token source guards the refresh. It is cancelled on a new refresh, when the
 * page disappears, and on dispose. A static helper separately checks location permission and
 * geolocates the user. It then opens a map of fuel stations, either nearby or along the route to
 * the segment's address.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Dash.Common.Localization.Resources;
using Dash.Data;
using Dash.Data.Models.Dto;
using Dash.Data.Models.Interfaces;
using Dash.Forms.Views;
using Dash.Forms.Views.Controls;
using Dash.Forms.Helpers;

namespace Dash.Forms.ViewModels
{
    public sealed class CarRentalDetailPageViewModel : BaseViewModel, IDisposable
    {
        /// <summary>
        /// Set from the constructor, and swapped for the fresh copy found on refresh. Every bound
        /// property is derived from it by `LoadData`.
        /// </summary>
        ISegment _segment;
        CancellationTokenSource _cts;
        string _startDay;
        string _startFormattedDate;
        string _endDay;
        string _endFormattedDate;
        string _bannerUrl;
        string _bannerTitle;
        string _bannerDetail;
        /// <summary>
        /// Default badge shown until `LoadData` picks one from the segment type.
        /// </summary>
        string _badgeImage = "im_badges_car.png";

        bool _disposedValue;

        public ObservableRangeCollection<BaseFooter> InfoList { get; } = new ObservableRangeCollection<BaseFooter>();

        public CarRentalDetailPageViewModel(ISegment segment)
        {
            _segment = segment;
            LoadData();
            _cts = new CancellationTokenSource();
            RefreshCommand = new Command((obj) =>
            {
                ExecuteRefreshCommand(obj);
            });
            DisplayAlertCommand = new Command(ExecuteDisplayAlertCommand);
        }

        public ICommand RefreshCommand { get; }

        async void ExecuteRefreshCommand(object parameter)
        {
            IsBusy = true;
            // Cancelling the previous source makes an older refresh stop after its sync call
            // returns, so only the newest refresh can replace the segment.
            CancelLoading();
            _cts = new CancellationTokenSource();
            CancellationToken token = _cts.Token;

            ITrip oldTrip = _segment.Parent;
            if (oldTrip != null)
            {
                // `AllowCache` lets the sync be answered from cached trip data.
                await DataSyncManager.GetTripsUpdatedAsync(token, Data.DataSourceOptions.AllowCache);

                // Cancelled by a newer refresh or by `OnDisappearing`. In that case it returns
                // without touching the segment.
                if (token.IsCancellationRequested)
                {
                    return;
                }

                TripCollection trips = DataCache.Instance.Trips;
                if (trips != null)
                {
                    // If the old parent was the current trip, the updated `CurrentTrip` is used.
                    // Otherwise the trip is matched by `TripId`.
                    ITrip trip = oldTrip is CurrentTrip ? (ITrip)trips.CurrentTrip : trips.Trips.FirstOrDefault(t => t.TripId == oldTrip.TripId);
                    ISegment segment = trip?.Segments?.FirstOrDefault(s => s.SegmentId == _segment.SegmentId);
                    // If the segment is gone or its type changed, the old data stays on screen.
                    if (segment != null && (segment.SegmentType == "car_rental" || segment.SegmentType == "limo"))
                    {
                        _segment = segment;
                        LoadData();
                    }
                }
            }

            IsBusy = false;
        }

        public ICommand DisplayAlertCommand { get; }

        static async void ExecuteDisplayAlertCommand(object parameter)
        {
            // Only a `BaseAlert` with a non-blank value raises an alert. Anything else is ignored.
            if (!(parameter is Data.Models.Dto.BaseAlert baseAlert) || string.IsNullOrWhiteSpace(baseAlert.Value))
            {
                return;
            }

            await AlertAdapter.DisplayAlertAsync(baseAlert.Value);
        }

        public string StartDay { get => _startDay; private set => SetProperty(ref _startDay, value); }

        public string StartFormattedDate { get => _startFormattedDate; private set => SetProperty(ref _startFormattedDate, value); }

        public string EndDay { get => _endDay; private set => SetProperty(ref _endDay, value); }

        public string EndFormattedDate { get => _endFormattedDate; private set => SetProperty(ref _endFormattedDate, value); }

        public string BannerUrl { get => _bannerUrl; private set => SetProperty(ref _bannerUrl, value); }

        public string BannerTitle { get => _bannerTitle; private set => SetProperty(ref _bannerTitle, value); }

        public string BadgeImage { get => _badgeImage; private set => SetProperty(ref _badgeImage, value); }

        public string BannerDetail { get => _bannerDetail; private set => SetProperty(ref _bannerDetail, value); }

        /// <summary>
        /// Any segment type other than "limo", including a null segment, gives "Car Details".
        /// </summary>
        public string ScreenName => _segment?.SegmentType == "limo" ? "Limo Details" : "Car Details";

        void LoadData()
        {
            // With no segment, every property keeps its current value.
            if (_segment == null)
                return;

            StartDay = _segment.StartDay;
            StartFormattedDate = _segment.StartFormattedDate;
            EndDay = _segment.EndDay;
            EndFormattedDate = _segment.EndFormattedDate;
            // An empty or null banner URL falls back to the bundled `im_cars.png` image.
            BannerUrl = !String.IsNullOrEmpty(_segment.BannerUrl) ? _segment.BannerUrl : "im_cars.png";
            BannerTitle = _segment.Title;
            BadgeImage = _segment.SegmentType == "limo" ? "im_badges_limo.png" : "im_badges_car.png";
            BannerDetail = _segment.Description;

            // When the segment has no footer, `InfoList` keeps whatever it held before.
            if (_segment.Footer != null)
            {
                List<BaseFooter> filteredFooterList = new List<BaseFooter>();
                foreach (BaseFooter baseFooter in _segment.Footer)
                {
                    if (string.IsNullOrWhiteSpace(baseFooter.Value))
                        baseFooter.Value = LocalizedStrings.NA;
                    filteredFooterList.Add(baseFooter);
                }

                // Rows are sorted by `Position`. For example, footers at positions 3, 1 and 2
                // appear in the order 1, 2, 3.
                InfoList.Reset(filteredFooterList.OrderBy(f => f.Position));
            }
        }

        /// <summary>
        /// Works without an instance. With no segment or a blank address, it searches near the
        /// user's current position only.
        /// </summary>
        public static async Task MapFuelLocations(INavigation navigation, ISegment carRentalSegment = null)
        {
            try
            {
                if (await Mapping.ObtainLocationPermissionStatusAsync() == Xamarin.Essentials.PermissionStatus.Granted)
                {
                    HeadsUpDisplay.Instance.ShowLoadingMessage();

                    Mapping.GeolocationResult location = await Mapping.GeolocateCurrentPosition();
                    // A null `navigation` is handled like a failed fix, except that no alert is
                    // shown.
                    if (navigation != null && location.Status == Mapping.GeolocationResultStatus.Success)
                    {
                        string address = carRentalSegment?.CompleteAddress;
                        try
                        {
                            MapPage fuelLocationPage;
                            // An address equal to the localized `NA` text counts as missing. `NA`
                            // is what `LoadData` writes into blank footer values.
                            if (address == LocalizedStrings.NA || string.IsNullOrWhiteSpace(address))
                            {
                                fuelLocationPage = await Mapping.MapNearbyPlaces(location.Position, LocalizedStrings.FindFuel, "gas_station", CustomPin.Type.GasStation);
                            }
                            else
                            {
                                // The route runs from the current position to the segment's
                                // address, using the vendor description as the destination name.
                                fuelLocationPage = await Mapping.MapPlacesAlongRoute(location.Position, carRentalSegment.VendorDescription, address, "FuelLocation", "gas_station", CustomPin.Type.GasStation);
                            }

                            await Navigator.PushPageAsync(navigation, fuelLocationPage);
                        }
                        finally
                        {
                            // Hides the loading message even if mapping or navigation throws.
                            HeadsUpDisplay.Instance.Hide();
                        }
                    }
                    else
                    {
                        // Only `Failed` gets an alert. Other non-success statuses just hide the
                        // loading message.
                        if (location.Status == Mapping.GeolocationResultStatus.Failed)
                        {
                            await AlertAdapter.DisplayAlertAsync(string.Format(LocalizedStrings.UnableToLocateFormat, LocalizedStrings.CurrentLocation));
                        }

                        HeadsUpDisplay.Instance.Hide();
                    }
                }
                else
                {
                    // Shown when location permission is anything other than granted.
                    await AlertAdapter.DisplayAlertAsync(LocalizedStrings.CannotContinue, LocalizedStrings.OK, Util.Values.Strings.LocationServicesUnavailable);
                }
            }
            catch (Exception exception)
            {
                // Exceptions are only written to the console, so callers never see them.
                System.Console.WriteLine("{0} {1}", nameof(CarRentalDetailPageViewModel), exception.Message);
            }
        }

        /// <summary>
        /// Disposes and nulls the source after cancelling, so a second call does nothing.
        /// </summary>
        void CancelLoading()
        {
            if (_cts != null)
            {
                _cts.Cancel();
                _cts.Dispose();
                _cts = null;
            }
        }

        internal void OnDisappearing()
        {
            CancelLoading();
        }

        void Dispose(bool disposing)
        {
            // `_disposedValue` makes repeated `Dispose` calls no-ops.
            if (!_disposedValue)
            {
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
