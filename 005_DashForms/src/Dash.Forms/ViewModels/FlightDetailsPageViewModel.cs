/*
 * Presents one flight segment on a details page. RefreshData copies the segment's times, dates,
 * airports, banner text, terminals and gates into bindable properties and rebuilds the footer
 * list. The two gate formatted strings are rebuilt from those properties each time they are read.
 * A refresh comes either from RefreshCommand, which first syncs trips from the cache, or from the
 * "OnDataRefresh" message that OnAppearing subscribes to. Both paths reach OnRefreshData, which
 * swaps in the newer copy of the same segment and then calls RefreshData. OnDisappearing and
 * Dispose cancel the shared CancellationTokenSource, and OnDisappearing also ends the message
 * subscription, so OnAppearing and OnDisappearing belong together in pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using Xamarin.Forms;
using Dash.Common.Localization.Resources;
using Dash.Data;
using Dash.Data.Models.Dto;
using Dash.Data.Models.Interfaces;
using Dash.Forms.Helpers;
using Dash.Forms.Views;
using Dash.Util;
using Dash.Util.Helpers;
using Strings = Dash.Util.Values.Strings;

namespace Dash.Forms.ViewModels
{
    public sealed class FlightDetailsPageViewModel : BaseViewModel, IDisposable
    {
        /// <summary>
        /// Font size shared by every span in both gate strings, labels and values alike.
        /// </summary>
        private const int FONT_SPAN_SIZE = 10;
        private readonly INavigation _navigation;
        /// <summary>
        /// Segment being shown. OnRefreshData replaces it when the cache holds a newer copy, so
        /// read it through this field rather than keeping its members elsewhere.
        /// </summary>
        private ISegment _flightSegment;
        /// <summary>
        /// Set from the segment's ConnectionSegment only when HasConnectionFlight is true.
        /// NavigateToConnectingFlightPage does nothing while it is null.
        /// </summary>
        private ISegment _connectingFlight;
        /// <summary>
        /// Token source for the current refresh. CancelLoading cancels, disposes and nulls it, and
        /// each refresh creates a new one.
        /// </summary>
        private CancellationTokenSource _cts;
        private bool _hasConnectingFlights;
        private string _departureGate;
        private string _arrivalGate;
        private string _departureTerminal;
        private string _arrivalTerminal;
        private FormattedString _departureGateFormattedString;
        private FormattedString _arrivalGateFormattedString;
        private string _departureTime;
        private string _arrivalTime;
        private string _startFormattedDate;
        private string _endFormattedDate;
        private string _startAirport;
        private string _endAirport;
        private string _bannerUrl;
        private string _bannerTitle;
        private string _bannerDetail;

        /// <summary>
        /// Footer rows under the flight details, without the connectingFlight entry and ordered by
        /// Position. RefreshData replaces the whole list on the main thread.
        /// </summary>
        public ObservableRangeCollection<BaseFooter> InfoList { get; } = new ObservableRangeCollection<BaseFooter>();
        /// <summary>
        /// RefreshData runs here so the bindable properties already hold the segment's values when
        /// the constructor returns.
        /// </summary>
        public FlightDetailsPageViewModel(INavigation navigation, ISegment segment)
        {
            _navigation = navigation;
            _flightSegment = segment;
            _cts = new CancellationTokenSource();

            RefreshData();

            RefreshCommand = new Command(ExecuteRefreshCommand);
            DisplayAlertCommand = new Command(ExecuteDisplayAlertCommand);
            NavigateToConnectingFlightCommand = new Command(NavigateToConnectingFlightPage);
        }

        #region Properties

        #region Commands

        public ICommand RefreshCommand { get; }

      
        #endregion

        /// <summary>
        /// Set to true by RefreshData when the segment reports a connection flight.
        /// </summary>
        public bool HasConnectingFlights
        {
            get => _hasConnectingFlights;
            set => SetProperty(ref _hasConnectingFlights, value);
        }

        /// <summary>
        /// Read straight from the current segment each time, with no backing field or change
        /// notification of its own. DepartureGateFormattedString also reads it.
        /// </summary>
        public string DepartureSeat
        {
            get => _flightSegment.Seat;
        }

        /// <summary>
        /// Falls back to the segment's own value while the backing field is null or empty.
        /// RefreshData sets the field from the segment, so after each refresh the two agree. The
        /// terminal and arrival gate properties below follow the same rule.
        /// </summary>
        public string DepartureGate
        {
            get => string.IsNullOrEmpty(_departureGate) ? _flightSegment.DepartureGate : _departureGate;
            set => SetProperty(ref _departureGate, value);
        }

        public string ArrivalGate
        {
            get => string.IsNullOrEmpty(_arrivalGate) ? _flightSegment.ArrivalGate : _arrivalGate;
            set => SetProperty(ref _arrivalGate, value);
        }

        public string DepartureTerminal
        {
            get => string.IsNullOrEmpty(_departureTerminal) ? _flightSegment.DepartureTerminal : _departureTerminal;
            set => SetProperty(ref _departureTerminal, value);
        }

        public string ArrivalTerminal
        {
            get => string.IsNullOrEmpty(_arrivalTerminal) ? _flightSegment.ArrivalTerminal : _arrivalTerminal;
            set => SetProperty(ref _arrivalTerminal, value);
        }

        #region Formatted Strings

        /// <summary>
        /// Builds a new FormattedString on every read, so RefreshData only has to raise
        /// PropertyChanged for it. Terminal spans are added only when
        /// IsNullWhiteSpaceOrNotAvailable does not flag the terminal. Gate and seat spans are
        /// always added, with NormalizeValue filling gaps. Labels are gray and values black. With
        /// terminal B, gate 12 and seat 14C the text reads "Terminal B  Gate 12 Seat 14C" with the
        /// localized labels, including a double space before Gate.
        /// </summary>
        public FormattedString DepartureGateFormattedString
        {
            get
            {
                _departureGateFormattedString = new FormattedString();
                if (!StringExtensions.IsNullWhiteSpaceOrNotAvailable(DepartureTerminal))
                {
                    _departureGateFormattedString.Spans.Add(new Span() { Text = LocalizedStrings.Terminal + " ", FontSize = FONT_SPAN_SIZE, ForegroundColor = Styles.Gray3 });
                    _departureGateFormattedString.Spans.Add(new Span() { Text = NormalizeValue(DepartureTerminal) + " ", FontSize = FONT_SPAN_SIZE, ForegroundColor = Styles.BlackTextColor });
                }
                _departureGateFormattedString.Spans.Add(new Span() { Text = " " + LocalizedStrings.Gate + " ", FontSize = FONT_SPAN_SIZE, ForegroundColor = Styles.Gray3 });
                _departureGateFormattedString.Spans.Add(new Span() { Text = NormalizeValue(DepartureGate), FontSize = FONT_SPAN_SIZE, ForegroundColor = Styles.BlackTextColor });
                _departureGateFormattedString.Spans.Add(new Span() { Text = " " + LocalizedStrings.Seat + " ", FontSize = FONT_SPAN_SIZE, ForegroundColor = Styles.Gray3 });
                _departureGateFormattedString.Spans.Add(new Span() { Text = NormalizeValue(DepartureSeat), FontSize = FONT_SPAN_SIZE, ForegroundColor = Styles.BlackTextColor });
                return _departureGateFormattedString;
            }
        }

        /// <summary>
        /// Maps null, empty and the literal "N/A" to the localized NA text. Whitespace-only values
        /// pass through unchanged.
        /// </summary>
        private static string NormalizeValue(string value)
        {
            return !string.IsNullOrEmpty(value) && value != "N/A" ? value : LocalizedStrings.NA;
        }

        /// <summary>
        /// Built the same way as DepartureGateFormattedString, but with no seat spans and no
        /// leading space before the gate label. Terminal B and gate 7 give "Terminal B Gate 7".
        /// </summary>
        public FormattedString ArrivalGateFormattedString
        {
            get
            {
                _arrivalGateFormattedString = new FormattedString();
                if (!StringExtensions.IsNullWhiteSpaceOrNotAvailable(ArrivalTerminal))
                {
                    _arrivalGateFormattedString.Spans.Add(new Span() { Text = LocalizedStrings.Terminal + " ", FontSize = FONT_SPAN_SIZE, ForegroundColor = Styles.Gray3 });
                    _arrivalGateFormattedString.Spans.Add(new Span() { Text = NormalizeValue(ArrivalTerminal) + " ", FontSize = FONT_SPAN_SIZE, ForegroundColor = Styles.BlackTextColor });
                }
                _arrivalGateFormattedString.Spans.Add(new Span() { Text = LocalizedStrings.Gate + " ", FontSize = FONT_SPAN_SIZE, ForegroundColor = Styles.Gray3 });
                _arrivalGateFormattedString.Spans.Add(new Span() { Text = NormalizeValue(ArrivalGate), FontSize = FONT_SPAN_SIZE, ForegroundColor = Styles.BlackTextColor });
                return _arrivalGateFormattedString;
            }
        }

        #endregion

        public string DepartureTime
        {
            get => _departureTime;
            set => SetProperty(ref _departureTime, value);
        }

        public string ArrivalTime
        {
            get => _arrivalTime;
            set => SetProperty(ref _arrivalTime, value);
        }

        public string StartFormattedDate
        {
            get => _startFormattedDate;
            set => SetProperty(ref _startFormattedDate, value);
        }

        public string EndFormattedDate
        {
            get => _endFormattedDate;
            set => SetProperty(ref _endFormattedDate, value);
        }

        public string StartAirport
        {
            get => _startAirport;
            set => SetProperty(ref _startAirport, value);
        }

        public string EndAirport
        {
            get => _endAirport;
            set => SetProperty(ref _endAirport, value);
        }

        public string BannerUrl
        {
            get => _bannerUrl;
            set => SetProperty(ref _bannerUrl, value);
        }

        public string BannerTitle
        {
            get => _bannerTitle;
            set => SetProperty(ref _bannerTitle, value);
        }

        public string BannerDetail
        {
            get => _bannerDetail;
            set => SetProperty(ref _bannerDetail, value);
        }

        public ICommand NavigateToConnectingFlightCommand { get; }

        #endregion
        
        /// <summary>
        /// async void because it runs as a command handler. Any earlier refresh is cancelled first
        /// so only the newest token is live. The sync and the swap are skipped when the segment has
        /// no parent trip, because OnRefreshData finds the segment through that trip.
        /// </summary>
        private async void ExecuteRefreshCommand(object parameter)
        {
            IsBusy = true;
            CancelLoading();
            _cts = new CancellationTokenSource();
            CancellationToken ct = _cts.Token;
            if (_flightSegment.Parent != null)
            {
                // Awaited so that OnRefreshData reads DataCache only after the sync with the cache
                // option has finished.
                await DataSyncManager.GetTripsUpdatedAsync(ct, DataSourceOptions.Cache);
                OnRefreshData();
            }
            IsBusy = false;
        }

        #region Methods

        /// <summary>
        /// The unused string parameter lets this method serve as the MessagingCenter callback for
        /// "OnDataRefresh". It does nothing unless the cache holds trips, the parent is a BaseTrip,
        /// and the cached collection's LastUpdate is later than the parent's. For example, a parent
        /// with the same LastUpdate as the collection is left alone.
        /// </summary>
        private void OnRefreshData(string message = null)
        {
            TripCollection trips = DataCache.Instance?.Trips;
            if (trips == null || !(_flightSegment.Parent is BaseTrip parentTrip) || parentTrip.LastUpdate >= trips.LastUpdate) return;

            ITrip parentTripUpdated;
            // A current trip is taken from CurrentTrip, and any other trip is matched by TripId.
            // If either lookup gives null, the segment search below yields null and nothing
            // changes.
            if (_flightSegment.Parent is CurrentTrip) parentTripUpdated = trips.CurrentTrip;
            else
                parentTripUpdated = trips.Trips?.FirstOrDefault(t => t.TripId == _flightSegment.Parent.TripId);
            
            var foundSegment = parentTripUpdated?.Segments?.FirstOrDefault(s => s.SegmentId == _flightSegment.SegmentId);
            // The type check keeps a segment ID that now belongs to a non-flight segment from
            // being shown on this page.
            if (foundSegment != null && foundSegment.SegmentType == "flight")
            {
                _flightSegment = foundSegment;
                // Pointing Parent at the updated trip makes the next LastUpdate comparison use the
                // fresh trip rather than the stale one.
                _flightSegment.Parent = parentTripUpdated;
                RefreshData();
            }
        }
        
        /// <summary>
        /// Copies every displayed value from the current segment into its property. Each setter
        /// raises its own change, while the two formatted strings have no setter and are announced
        /// by hand.
        /// </summary>
        private void RefreshData()
        {
            if (_flightSegment.HasConnectionFlight)
            {
                HasConnectingFlights = true;
                _connectingFlight = _flightSegment.ConnectionSegment;
            }

            DepartureTime = _flightSegment.StartTime;
            ArrivalTime = _flightSegment.EndTime;
            StartFormattedDate = _flightSegment.StartFormattedDate;
            EndFormattedDate = _flightSegment.EndFormattedDate;
            BannerUrl = !string.IsNullOrEmpty(_flightSegment.BannerUrl) ? _flightSegment.BannerUrl : "im_flights.png";
            BannerTitle = !string.IsNullOrEmpty(_flightSegment.Description) ? _flightSegment.Description : _flightSegment.ShortTitle;
            BannerDetail = _flightSegment.OperatedBy;
            // Null-conditional, so a segment without a start or end location shows no airport
            // instead of throwing.
            StartAirport = _flightSegment.Start?.Description;
            EndAirport = _flightSegment.End?.Description;
            DepartureTerminal = _flightSegment.DepartureTerminal;
            DepartureGate = _flightSegment.DepartureGate;
            ArrivalTerminal = _flightSegment.ArrivalTerminal;
            ArrivalGate = _flightSegment.ArrivalGate;
            OnPropertyChanged(nameof(DepartureGateFormattedString));
            OnPropertyChanged(nameof(ArrivalGateFormattedString));

            //Setting the footer
            if (_flightSegment.Footer != null)
            {
                // The connectingFlight footer entry is dropped here, and connections are reached
                // through NavigateToConnectingFlightCommand.
                var footerList = _flightSegment.Footer.Where(x => x.Key != "connectingFlight").OrderBy(x => x.Position).ToList();

                var newFooterList = new List<BaseFooter>();
                foreach (var f in footerList)
                {
                    // Each footer item gets this segment as its Parent before it is listed.
                    f.Parent = _flightSegment;
                    newFooterList.Add(f);
                }
                //Firing on Main Thread cuz ReOrderableCollectionView has its views and stuff fired in main thread and we getting cross threading exceptions otherwise.
                Device.BeginInvokeOnMainThread(() =>
                {
                    InfoList.Reset(newFooterList.OrderBy(f => f.Position));
                });
            }
        }

        #region MessageCenter

        /// <summary>
        /// Called when the Page reappears after being hidden behind something else
        /// and will subscribe to the OnDataRefresh event fron MessaginCenter 
        /// </summary>
        internal void OnAppearing()
        {
            // Each call adds a subscription for this view model, and OnDisappearing removes it.
            MessagingCenter.Subscribe<string>(this, "OnDataRefresh", OnRefreshData);
        }

        /// <summary>
        /// Called when the Page disappears from view.
        /// </summary>
        internal void OnDisappearing()
        {
            // Cancels any refresh still running before the page leaves view.
            CancelLoading();
            MessagingCenter.Unsubscribe<string>(this, "OnDataRefresh");
        }

        #endregion
        
        /// <summary>
        /// The null check means repeated calls, such as OnDisappearing followed by Dispose, do
        /// nothing after the first.
        /// </summary>
        private void CancelLoading()
        {
            if (_cts == null) return;
            _cts.Cancel();
            _cts.Dispose();
            _cts = null;
        }
        #endregion

        #region NavigationCommands

        /// <summary>
        /// Does nothing without a connection. The page type passed on is 1 when the current segment
        /// is a TripSegment and 0 otherwise, and the connecting segment opens on a new
        /// FlightDetailsPage.
        /// </summary>
        private async void NavigateToConnectingFlightPage(object sender)
        {
            if (_connectingFlight == null) return;
            int detailsPageType = _flightSegment is TripSegment ? 1 : 0;
            await Navigator.PushPageAsync(_navigation, 
                new FlightDetailsPage(LocalizedStrings.FlightDetails, detailsPageType, _connectingFlight));
            
        }
           
        #endregion
        
        #region Dispose
        private bool _disposedValue;
        /// <summary>
        /// _disposedValue makes a second call do nothing. Disposing only cancels the token source,
        /// and the message subscription is ended by OnDisappearing.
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

        public ICommand DisplayAlertCommand { get;}
        /// <summary>
        /// Ignores parameters that are not a BaseAlert or whose Value is blank, so only non-empty
        /// alert text is shown.
        /// </summary>
        private static async void ExecuteDisplayAlertCommand(object parameter)
        {
            if (!(parameter is BaseAlert alert) || string.IsNullOrWhiteSpace(alert.Value)) return;
            await AlertAdapter.DisplayAlertAsync(alert.Value);
        }
    }
}
