/*
 * Presents one hotel segment on a details page. LoadData copies the segment's dates, address,
 * phone, banner, confirmation number, footer rows and amenities into bindable properties and
 * collections. It runs from the constructor, and again when RefreshCommand finds a fresh copy of
 * the same hotel segment in the cached trips. OpenMapCommand geocodes the address and pushes a map
 * page, CallCommand dials the hotel's phone using the location's country, and DisplayAlertCommand
 * shows a footer alert. OnDisappearing and Dispose both cancel the token source that each refresh
 * replaces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

using Dash.Common.Localization.Resources;
using Dash.Data;
using Dash.Data.Models.Dto;
using Dash.Data.Models.Interfaces;
using Dash.Forms.Helpers;
using Dash.Forms.Models;
using Dash.Forms.Views;
using Dash.Forms.Views.Controls;
using Dash.Util;
using Dash.Util.Helpers;
using Dash.Util.Values;

namespace Dash.Forms.ViewModels
{
    public sealed class HotelDetailPageViewModel : BaseViewModel, IDisposable
    {
        #region Properties

        private readonly INavigation _navigation;
        private ISegment _hotelSegment;
        /// <summary>
        /// Token source for the current refresh. CancelLoading cancels, disposes and nulls it.
        /// </summary>
        private CancellationTokenSource _cts;
        private string _startDay;
        private string _startFormattedDate;
        private string _endDay;
        private string _endFormattedDate;
        private string _phoneNumber;
        /// <summary>
        /// Starts as the localized NA text and keeps its last value when the segment has no footer.
        /// </summary>
        private string _confirmationNumber = LocalizedStrings.NA;
        private string _completeAddress;
        private string _addrLine1;
        /// <summary>
        /// Banner shown until LoadData sets one from the segment.
        /// </summary>
        private string _banner = "im_hotels.png";
        private string _bannerTitle;
        /// <summary>
        /// Footer rows ordered by Position, with blank values shown as NA.
        /// </summary>
        public ObservableRangeCollection<BaseFooter> InfoList { get; } = new ObservableRangeCollection<BaseFooter>();
        public ObservableRangeCollection<HotelAmenity> HotelAmenities { get; } = new ObservableRangeCollection<HotelAmenity>();

        public string StartDay
        {
            get => _startDay;
            set => SetProperty(ref _startDay, value);
        }

        public string StartFormattedDate
        {
            get => _startFormattedDate;
            set => SetProperty(ref _startFormattedDate, value);
        }

        public string EndDay
        {
            get => _endDay;
            set => SetProperty(ref _endDay, value);
        }

        public string EndFormattedDate
        {
            get => _endFormattedDate;
            set => SetProperty(ref _endFormattedDate, value);
        }

        public string PhoneNumber
        {
            get => _phoneNumber;
            set => SetProperty(ref _phoneNumber, value);
        }

        public string ConfirmationNumber
        {
            get => _confirmationNumber;
            set => SetProperty(ref _confirmationNumber, value);
        }

        public string CompleteAddress
        {
            get => _completeAddress;
            set => SetProperty(ref _completeAddress, value);
        }

        public string AddressLine1
        {
            get => _addrLine1;
            set => SetProperty(ref _addrLine1, value);
        }

        public string Banner
        {
            get => _banner;
            set => SetProperty(ref _banner, value);
        }

        public string BannerTitle
        {
            get => _bannerTitle;
            set => SetProperty(ref _bannerTitle, value);
        }
        #endregion

        #region Commands

        public ICommand RefreshCommand { get; }

        public Command OpenMapCommand { get; }

        public Command CallCommand { get; }

        #endregion

        #region Methods

        public HotelDetailPageViewModel(INavigation navigation, ISegment hotelSegment)
        {
            _navigation = navigation;
            _hotelSegment = hotelSegment;
            _cts = new CancellationTokenSource();

            RefreshCommand = new Command(ExecuteRefreshCommand);
            OpenMapCommand = new Command(NavigateMap);
            CallCommand = new Command(ExecuteCallCommand);
            DisplayAlertCommand = new Command(ExecuteDisplayAlertCommand);
            LoadData();
        }

        /// <summary>
        /// async void command handler. It cancels any earlier refresh first so only the newest
        /// token is live. Unlike the flight page, the cached trip is used without a LastUpdate
        /// check, the segment's Parent is not reassigned, and only a segment of type "hotel" is
        /// accepted.
        /// </summary>
        private async void ExecuteRefreshCommand(object parameter)
        {
            IsBusy = true;
            CancelLoading();
            _cts = new CancellationTokenSource();
            CancellationToken ct = _cts.Token;
            ITrip oldTrip = _hotelSegment.Parent;
            if (oldTrip != null)
            {
                await DataSyncManager.GetTripsUpdatedAsync(ct, options: DataSourceOptions.Cache);
                TripCollection trips = DataCache.Instance.Trips;
                if (trips != null)
                {
                    ITrip mTrip;
                    // A current trip comes from CurrentTrip, and any other trip is matched by
                    // TripId. A null at any step leaves the shown segment as it was.
                    if (oldTrip is CurrentTrip)
                        mTrip = trips.CurrentTrip;
                    else
                        mTrip = trips.Trips?.FirstOrDefault(t => t.TripId == oldTrip.TripId);

                    ISegment foundSegment = mTrip?.Segments?.FirstOrDefault(s => s.SegmentId == _hotelSegment.SegmentId);
                    if (foundSegment != null && foundSegment.SegmentType == "hotel")
                    {
                        _hotelSegment = foundSegment;
                        LoadData();
                    }
                }
            }
            IsBusy = false;
        }

        /// <summary>
        /// Returns early when the name and both address lines are empty. If location permission is
        /// granted, it shows the loading display, geocodes the address and pushes a MapPage with a
        /// hotel pin. Without permission it shows the location-services alert. Any exception is
        /// only written to the console.
        /// </summary>
        private async void NavigateMap()
        {
            try
            {
                if (string.IsNullOrEmpty(_hotelSegment.AddressName) && string.IsNullOrEmpty(_hotelSegment.AddrLine1) && string.IsNullOrEmpty(_hotelSegment.AddrLine2))
                    return;

                var locationPermission = await Mapping.ObtainLocationPermissionStatusAsync();
                if (locationPermission == PermissionStatus.Granted)
                {
                    HeadsUpDisplay.Instance.ShowLoadingMessage();

                    Mapping.GeolocationResult geoLocation = await Mapping.GeocodeAddressAsync(_hotelSegment.AddressName, _hotelSegment.AddrLine1, _hotelSegment.AddrLine2);
                    // A missing navigation or any status other than Success stops here. Only
                    // Unavailable tells the user, and the loading display is hidden in both cases.
                    if (_navigation == null || geoLocation.Status != Mapping.GeolocationResultStatus.Success)
                    {
                        if (geoLocation.Status == Mapping.GeolocationResultStatus.Unavailable)
                        {
                            string message = string.Format(LocalizedStrings.UnableToLocateFormat, _hotelSegment.AddressName);
                            await AlertAdapter.DisplayAlertAsync(message);
                        }
                        HeadsUpDisplay.Instance.Hide();
                        return; //doesn't navigate or open anything if the address was unable to be found via the geo locator
                    }

                    // The pin address holds only the two address lines, and the title is passed
                    // separately.
                    string address = FormatAddress(null, _hotelSegment.AddrLine1, _hotelSegment.AddrLine2);
                    var hotelPlace = new Place(geoLocation.Position, _hotelSegment.Title, address, null, CustomPin.Type.Hotel, allowMenu: true);

                    await Navigator.PushPageAsync(_navigation, new MapPage(_hotelSegment.Title, hotelPlace));
                    HeadsUpDisplay.Instance.Hide();
                }
                else
                {
                    await AlertAdapter.DisplayAlertAsync(
                        LocalizedStrings.CannotContinue,
                        LocalizedStrings.OK,
                Strings.LocationServicesUnavailable);
                }

            }
            catch (Exception e)
            {
                Console.WriteLine("HotelDetailPageViewModel " + e.Message);
            }
        }

        /// <summary>
        /// Skips an empty or "N/A" phone. The country comes from the start location, else the end
        /// location. The call is tracked only after CallAsync completes.
        /// </summary>
        private async void ExecuteCallCommand()
        {
            if (string.IsNullOrEmpty(_hotelSegment.Phone) || _hotelSegment.Phone == "N/A")
                return;

            var countryCode = _hotelSegment.Start?.Country ?? _hotelSegment.End?.Country;
            await ContactTravelAdvisorService.Instance.CallAsync(_hotelSegment.Phone, countryCode);
            AnalyticsTracker.Instance.TrackEvent("called_number");
        }

        /// <summary>
        /// Joins the parts with ", " and trims spaces and commas from the two ends. For example,
        /// (null, "1 Main St", "Springfield") first gives ", 1 Main St, Springfield" and then "1
        /// Main St, Springfield".
        /// </summary>
        private static string FormatAddress(string addrName, string addrLine1, string addrLine2)
        {
            return $"{addrName}, {addrLine1}, {addrLine2}".Trim(' ', ',');
        }

        public ICommand DisplayAlertCommand { get; }
        /// <summary>
        /// Shows the alert text only when the parameter is a BaseAlert with a non-blank Value.
        /// </summary>
        private static async void ExecuteDisplayAlertCommand(object parameter)
        {
            if (!(parameter is BaseAlert alert) || string.IsNullOrWhiteSpace(alert.Value)) return;
            await AlertAdapter.DisplayAlertAsync(alert.Value);
        }

        /// <summary>
        /// Copies the segment's values into the properties. An empty address falls back to the
        /// localized NA text and an empty banner to "im_hotels.png". The phone is formatted with
        /// the start location's country, else the end location's.
        /// </summary>
        private void LoadData()
        {
            StartDay = _hotelSegment.StartDay;
            StartFormattedDate = _hotelSegment.StartFormattedDate;
            EndDay = _hotelSegment.EndDay;
            EndFormattedDate = _hotelSegment.EndFormattedDate;
            AddressLine1 = _hotelSegment.AddrLine1;
            CompleteAddress = !string.IsNullOrEmpty(_hotelSegment.CompleteAddress) ? _hotelSegment.CompleteAddress : LocalizedStrings.NA;
            PhoneNumber = ContactTravelAdvisorService.Instance.FormatPhoneNumber(_hotelSegment.PhoneNumber, _hotelSegment.Start?.Country ?? _hotelSegment.End?.Country);
            Banner = !string.IsNullOrEmpty(_hotelSegment.BannerUrl) ? _hotelSegment.BannerUrl : "im_hotels.png";
            BannerTitle = _hotelSegment.Title;
            //Setting the footer
            if (_hotelSegment.Footer != null)
            {
                // Takes the Value of the first footer entry keyed "confNum", or NA when there is
                // no such entry or its Value is null.
                ConfirmationNumber = _hotelSegment.Footer.FirstOrDefault(f => f.Key == "confNum")?.Value ?? LocalizedStrings.NA;

                var newFooterList = new List<BaseFooter>();
                foreach (var f in _hotelSegment.Footer)
                {
                    // Blank values are overwritten with NA on the footer objects themselves, so
                    // the change stays on the segment's footer items.
                    if (string.IsNullOrWhiteSpace(f.Value))
                        f.Value = LocalizedStrings.NA;
                    newFooterList.Add(f);
                }

                // InfoList is reset on the calling thread, whereas the flight page posts its reset
                // to the main thread.
                InfoList.Reset(newFooterList.OrderBy(f => f.Position));
            }
            // Amenities are reset on every load, whether or not the segment has a footer.
            HotelAmenities.Reset(_hotelSegment.HotelAmenities);
        }

        /// <summary>
        /// The null check means later calls, such as Dispose after OnDisappearing, do nothing after
        /// the first.
        /// </summary>
        private void CancelLoading()
        {
            if (_cts == null) return;
            _cts.Cancel();
            _cts.Dispose();
            _cts = null;
        }

        internal void OnDisappearing()
        {
            CancelLoading();
        }
        #endregion

        #region Dispose
        private bool _disposedValue;
        /// <summary>
        /// _disposedValue makes repeat calls do nothing. Disposing only cancels the token source.
        /// </summary>
        private void Dispose(bool disposing)
        {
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
        #endregion
    }
}
