/*
 * Drives a filtered list of alternative flights for one segment. Each change to the airline,
 * stop-count or departure-time filters calls LoadAlternateFlights. That method starts a background
 * task, which fetches through DataLayer only when the cached FlightResponse is missing, empty or
 * expired, then filters the cached collections and resets FlightList on the main thread. The field
 * _isFlightsRefreshAvailable gates the filter setters: it is cleared when a load starts and set
 * again when the load ends. While it is clear, the stop and airline toggles ignore new values and
 * no further load starts. OnDisappearing cancels the token of the running load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using Dash.Common.Localization.Resources;
using Dash.Data;
using Dash.Data.Models.Dto;
using Dash.Data.Models.Interfaces;
using Dash.Util.Helpers;
using Xamarin.Forms;

namespace Dash.Forms.ViewModels
{
    public class AlternateFlightsViewModel : BaseViewModel
    {
        #region private fields

        /// <summary>
        /// Defaults for the departure-time slider bounds; 1439 is also the upper bound used when no
        /// departure can be parsed from the flights.
        /// </summary>
        private const int DEPARTURE_TIME_MAXIMUM_DEFAULT_VALUE = 1439;
        private const int DEPARTURE_TIME_MINIMUM_DEFAULT_VALUE = 0;

        private readonly ISegment _flightSegment;
        /// <summary>
        /// True while no load is queued or running; the setters read it without the lock, and
        /// LoadAlternateFlights checks it again under the lock.
        /// </summary>
        private bool _isFlightsRefreshAvailable;
        /// <summary>
        /// Kept across loads, so filter changes reuse it until it is empty or DataCache reports it
        /// expired.
        /// </summary>
        private FlightResponse _cachedFlights;
        /// <summary>
        /// Belongs to the most recent load; it is replaced at the start of each load and cancelled
        /// and cleared by OnDisappearing.
        /// </summary>
        private CancellationTokenSource _loadAllAlternativeFlightsCancellationTokenSource;

        /// <summary>
        /// All three stop toggles start on, so no stop count is hidden until the user turns one
        /// off.
        /// </summary>
        private bool _showNonstopFlights = true,
            _showOneStopFlights = true,
            _showTwoStopFlights = true;

        private bool _isFilteringEnabled;

        /// <summary>
        /// Set during filtering from the current result, so the view can tell which stop counts
        /// exist.
        /// </summary>
        private bool _containsNonstopFlights,
            _containsOneStopFlights,
            _containsTwoStopFlights;

        private string _filterButtonText;

        private float _departureTimeUpperValue,
            _departureTimeLowerValue;

        private int _departureTimeMaximumValue,
            _departureTimeMinimumValue;

        private string _heroIcon;
        private bool _visibility;
        private bool _noFlightsVisibility;
        private bool _showAllAirlines;
        private string _flightConnectionTitle;
        private string _bannerImage;

        #endregion

        #region .ctor

        public ObservableRangeCollection<IFlight> FlightList { get; } = new ObservableRangeCollection<IFlight>();

        /// <summary>
        /// Order matters here. The gate is opened first, so setting ShowAllAirlines starts the
        /// initial load. That load closes the gate before its task runs, so the assignments that
        /// follow only reset filter state and the button text while the load runs, without starting
        /// another load.
        /// </summary>
        public AlternateFlightsViewModel(ISegment segment)
        {
            _flightSegment = segment;
            _isFlightsRefreshAvailable = true;
            ShowAllAirlines = false;
            IsFilteringEnabled = false;
            Visibility = false;
            NoFlightsVisibility = false;

            BannerImage = segment.BannerUrl;
            HeroIcon = segment.HeroIcon;
            ToggleFilteringCommand = new Command(ExecuteToggleFiltering);
        }
        #endregion

        #region methods

        /// <summary>
        /// Ignored while IsBusy is set, so the filter panel cannot be toggled while a load is
        /// running.
        /// </summary>
        private void ExecuteToggleFiltering()
        {
            if (!IsBusy)
            {
                IsFilteringEnabled = !IsFilteringEnabled;
            }
        }

        #endregion

        #region binding properties

        public bool IsFilteringEnabled
        {
            get => _isFilteringEnabled;
            // Raises the change even when the value is unchanged. Turning filtering off restores
            // the stop toggles through their fields rather than their setters, because each setter
            // would start its own load, and then notifies each name by hand. In both cases one
            // reload follows if the gate is open.
            set
            {
                _isFilteringEnabled = value;
                OnPropertyChanged();
                if (!_isFilteringEnabled)
                {
                    FilterButtonText = LocalizedStrings.FilterResults;
                    _showNonstopFlights = _showOneStopFlights = _showTwoStopFlights = true;
                    OnPropertyChanged(nameof(ShowNonstopFlights));
                    OnPropertyChanged(nameof(ShowOneStopFlights));
                    OnPropertyChanged(nameof(ShowTwoStopFlights));
                    DepartureTimeMaximumValue = DEPARTURE_TIME_MINIMUM_DEFAULT_VALUE;
                    DepartureTimeMinimumValue = DEPARTURE_TIME_MAXIMUM_DEFAULT_VALUE;
                }
                else
                {
                    FilterButtonText = LocalizedStrings.CancelFilter;
                }

                if (_isFlightsRefreshAvailable)
                {
                    LoadAlternateFlights();
                }
            }
        }

        public bool ContainsNonstopFlights
        {
            get => _containsNonstopFlights;
            set { SetProperty(ref _containsNonstopFlights, value); }
        }

        public bool ContainsOneStopFlights
        {
            get => _containsOneStopFlights;
            set { SetProperty(ref _containsOneStopFlights, value); }
        }

        public bool ContainsTwoStopFlights
        {
            get => _containsTwoStopFlights;
            set { SetProperty(ref _containsTwoStopFlights, value); }
        }

        public string FilterButtonText
        {
            get => _filterButtonText;
            set { SetProperty(ref _filterButtonText, value); }
        }

        public float DepartureTimeUpperValue
        {
            get => _departureTimeUpperValue;
            // Clamps only from above: with a maximum of 900, a value of 1000 is stored as 900.
            set
            {
                var newValue = value;
                if (newValue > DepartureTimeMaximumValue)
                {
                    newValue = DepartureTimeMaximumValue;
                }
                SetProperty(ref _departureTimeUpperValue, newValue);
            }
        }

        public float DepartureTimeLowerValue
        {
            get => _departureTimeLowerValue;
            // Clamps only from below: with a minimum of 300, a value of 100 is stored as 300.
            set
            {
                var newValue = value;
                if (newValue < DepartureTimeMinimumValue)
                {
                    newValue = DepartureTimeMinimumValue;
                }
                SetProperty(ref _departureTimeLowerValue, newValue);
            }
        }

        public int DepartureTimeMaximumValue
        {
            get => _departureTimeMaximumValue;
            set { SetProperty(ref _departureTimeMaximumValue, value); }
        }

        public int DepartureTimeMinimumValue
        {
            get => _departureTimeMinimumValue;
            set { SetProperty(ref _departureTimeMinimumValue, value); }
        }

        public string HeroIcon
        {
            get { return _heroIcon; }
            set { SetProperty(ref _heroIcon, value); }
        }

        public bool Visibility
        {
            get { return _visibility; }
            set { SetProperty(ref this._visibility, value); }
        }

        public bool NoFlightsVisibility
        {
            get { return _noFlightsVisibility; }
            set { SetProperty(ref this._noFlightsVisibility, value); }
        }

        public bool ShowAllAirlines
        {
            get => _showAllAirlines;
            // While a load is running the new value is dropped, but PropertyChanged is still
            // raised, so a bound switch re-reads the unchanged field and snaps back to it.
            set
            {
                if (_isFlightsRefreshAvailable)
                {
                    _showAllAirlines = value;
                    LoadAlternateFlights();
                }
                OnPropertyChanged();
            }
        }

        public bool ShowNonstopFlights
        {
            get => _showNonstopFlights;
            // Uses the same gate and snap-back behaviour as ShowAllAirlines.
            set
            {
                if (_isFlightsRefreshAvailable)
                {
                    _showNonstopFlights = value;
                    LoadAlternateFlights();
                }
                OnPropertyChanged();
            }
        }

        public bool ShowOneStopFlights
        {
            get => _showOneStopFlights;
            set
            {
                if (_isFlightsRefreshAvailable)
                {
                    _showOneStopFlights = value;
                    LoadAlternateFlights();
                }
                OnPropertyChanged();
            }
        }

        public bool ShowTwoStopFlights
        {
            get => _showTwoStopFlights;
            set
            {
                if (_isFlightsRefreshAvailable)
                {
                    _showTwoStopFlights = value;
                    LoadAlternateFlights();
                }
                OnPropertyChanged();
            }
        }

        public string FlightConnectionTitle
        {
            // Rebuilt on every read, so a value passed to the setter is overwritten rather than
            // returned. The stop count is the connection segment's FlightCounter minus one, and
            // the ConnectionSegment chain is walked to name the stops. For example, FlightCounter
            // 3 with a chain ending at FRA and then JFK gives stops 2 and the text "2 Stops
            // (FRA/JFK)".
            get
            {
                if (_flightSegment.HasConnectionFlight)
                {
                    var stops = _flightSegment.ConnectionSegment.FlightCounter - 1;
                    if (_flightSegment.ConnectionSegment == null || stops == 0)
                    {
                        return LocalizedStrings.Nonstop;
                    }
                                        
                    var tempList = new List<ISegment>();

                    for (var tempSegment = _flightSegment.ConnectionSegment; tempSegment != null; tempSegment = tempSegment.ConnectionSegment)
                    {
                        tempList.Add(tempSegment);
                    }


                    var stopStr = stops == 1 ? LocalizedStrings.Stop : LocalizedStrings.Stops;
                    // Take(stops) limits the names to the counted stops, even if the chain is
                    // longer.
                    var joinString = string.Join("/", tempList.Take(stops).Select(f => f.EndCityCode));
                    _flightConnectionTitle = $"{stops} {stopStr} ({joinString})";
                    return _flightConnectionTitle;
                }

                return LocalizedStrings.Nonstop;

            }
            set { SetProperty(ref _flightConnectionTitle, value); }
        }

        public string BannerImage
        {
            get { return _bannerImage; }
            set { SetProperty(ref _bannerImage, value); }
        }

        /// <summary>
        /// Read straight from the segment on each access; no change notification is raised for
        /// them.
        /// </summary>
        public string BannerFirstTitle => _flightSegment.Start.CityCode;
        public string BannerSecondTitle => _flightSegment.End.CityCode;
        public string BannerDescription => _flightSegment.Start.City + " / " + _flightSegment.End.City;

        public string CurrentFlightStartTime => _flightSegment.StartTime;
        public string CurrentFlightEndTime => _flightSegment.EndTime;
        public string CurrentFlightCompany => _flightSegment.VendorDescription;

        public ICommand ToggleFilteringCommand { get; }

        #endregion

        #region internal methods

        /// <summary>
        /// A lower value below the minimum or an upper value above the maximum is pulled in by the
        /// setters before the reload uses them.
        /// </summary>
        internal void SetDepartureTimeRange(float lowerValue, float upperValue)
        {
            DepartureTimeLowerValue = lowerValue;
            DepartureTimeUpperValue = upperValue;
            if (_isFlightsRefreshAvailable)
            {
                LoadAlternateFlights();
            }
        }

        /// <summary>
        /// A load that finds this token cancelled after its fetch takes the early-exit path and
        /// leaves FlightList as it was.
        /// </summary>
        internal void OnDisappearing()
        {
            if (_loadAllAlternativeFlightsCancellationTokenSource != null)
            {
                _loadAllAlternativeFlightsCancellationTokenSource.Cancel();
                _loadAllAlternativeFlightsCancellationTokenSource.Dispose();
                _loadAllAlternativeFlightsCancellationTokenSource = null;
            }
        }

        #endregion

        #region private methods

        /// <summary>
        /// Double-checked gate: the outer test skips the lock when a load is already queued, and
        /// the inner test under the lock lets only one caller close the gate and start a task. The
        /// gate is closed before Task.Run, so calls made while the task is starting are ignored.
        /// </summary>
        private void LoadAlternateFlights()
        {
            if (_isFlightsRefreshAvailable)
            {
                lock (this)
                {
                    if (_isFlightsRefreshAvailable)
                    {
                        _isFlightsRefreshAvailable = false;
                        System.Threading.Tasks.Task.Run(async () =>
                        {
                            // Any earlier source is cancelled and disposed before a new one
                            // replaces it, so each load gets its own token.
                            if (_loadAllAlternativeFlightsCancellationTokenSource != null)
                            {
                                _loadAllAlternativeFlightsCancellationTokenSource.Cancel();
                                _loadAllAlternativeFlightsCancellationTokenSource.Dispose();
                            }

                            _loadAllAlternativeFlightsCancellationTokenSource = new CancellationTokenSource();
                            var token = _loadAllAlternativeFlightsCancellationTokenSource.Token;
                            await LoadAlternateFlights(token);
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Runs on a worker thread. The data layer is called only when the cache is missing, empty
        /// or expired; otherwise the filters are applied to the cached collections.
        /// </summary>
        private async System.Threading.Tasks.Task LoadAlternateFlights(CancellationToken token)
        {
            IsBusy = true;

            if (_cachedFlights?.FlightsCollection == null || _cachedFlights.FlightsCollection.Length < 1 ||
                DataCache.HasExpired(DataCache.Duration.AlternateFlights, _cachedFlights.LastUpdate))
            {
                _cachedFlights = await DataLayer.Instance.GetAlternateFlightsAsync(_flightSegment, token, true);
            }

            // On cancellation or an empty response, the no-flights state is shown and the gate
            // reopened; FlightList keeps its previous contents.
            if (token.IsCancellationRequested || _cachedFlights?.FlightsCollection?.Any() != true)
            {
                IsBusy = false;
                Visibility = true;
                _isFlightsRefreshAvailable = true;
                NoFlightsVisibility = true;
                return;
            }

            var flights = _cachedFlights?.FlightsCollection ?? new FlightCollection[0];
            // Keeps a collection only when every flight in it is marketed by the segment's vendor,
            // and drops collections whose Flights is null. If the predicate throws, the message
            // goes to the console and flights stays unfiltered, because the assignment never
            // completes.
            if (!ShowAllAirlines)
            {
                try
                {
                    flights = flights.Where(x =>
                    {
                        if (x.Flights != null)
                        {
                            return x.Flights.All(f => f.MarketingVendor.Code == _flightSegment.VendorCode);
                        }
                        return false;
                    }).ToArray();
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine(ex.Message);
                }

            }

            // The stop and departure-time filters apply only while filtering is enabled; otherwise
            // FlightList gets every collection that passed the airline filter.
            if (IsFilteringEnabled)
            {
                // The bounds start inverted, so the first parsed departure sets both. A collection
                // is skipped when its first flight is missing or its StartTimeFormatted does not
                // parse.
                var min = int.MaxValue;
                var max = int.MinValue;

                foreach (var s in flights)
                {
                    var firstFlight = s.Flights?.FirstOrDefault();
                    if (firstFlight != null && DateTime.TryParse(firstFlight.StartTimeFormatted, out var dt))
                    {
                        var val = dt.TotalMinutesPassedForDate();
                        if (val < min) min = val;
                        if (val > max) max = val;
                    }
                }

                // A single departure value such as 600 gives min 600 and max 601, so the range is
                // not empty. If nothing parsed, min is still int.MaxValue and the range falls back
                // to 0 to 1439.
                if (min == max) max++;
                if (min > max)
                {
                    min = 0;
                    max = DEPARTURE_TIME_MAXIMUM_DEFAULT_VALUE;
                }

                UpdateDepartureDateRangeBounds(min, max);

                // Collections are grouped by flight count: one flight counts as nonstop, two as
                // one stop and three as two stops. Collections with more flights, or with null
                // Flights, are never removed by the stop toggles.
                IEnumerable<FlightCollection> oneStopFlights = flights.Where(x => x.Flights?.Length == 1).ToArray();
                IEnumerable<FlightCollection> twoStopFlights = flights.Where(x => x.Flights?.Length == 2).ToArray();
                IEnumerable<FlightCollection> threeStopFlights = flights.Where(x => x.Flights?.Length == 3).ToArray();
                ContainsNonstopFlights = oneStopFlights.Any();
                ContainsOneStopFlights = twoStopFlights.Any();
                ContainsTwoStopFlights = threeStopFlights.Any();

                if (!ShowNonstopFlights)
                {
                    flights = flights.Except(oneStopFlights).ToArray();
                }

                if (!ShowOneStopFlights)
                {
                    flights = flights.Except(twoStopFlights).ToArray();
                }

                if (!ShowTwoStopFlights)
                {
                    flights = flights.Except(threeStopFlights).ToArray();
                }

                if (DepartureTimeUpperValue <= DepartureTimeMaximumValue || DepartureTimeLowerValue >= DepartureTimeMinimumValue)
                {
                    // A collection is kept only if its first flight's departure parses and lies
                    // within the lower and upper values inclusive; collections that do not parse
                    // are dropped here.
                    var filteredFlights = new List<FlightCollection>();
                    foreach (var f in flights)
                    {
                        var firstFlight = f.Flights?.FirstOrDefault();
                        if (firstFlight != null && DateTime.TryParse(firstFlight.StartTimeFormatted, out var dt))
                        {
                            var val = dt.TotalMinutesPassedForDate();
                            if (val >= DepartureTimeLowerValue && val <= DepartureTimeUpperValue)
                            {
                                filteredFlights.Add(f);
                            }
                        }
                    }

                    flights = filteredFlights.ToArray();
                }
            }


            // FlightList is bound to the UI, so it is reset on the main thread. The flags below
            // are set right after the reset is queued, possibly before it runs.
            Device.BeginInvokeOnMainThread(() =>
            {
                FlightList.Reset(flights);
            });

            _isFlightsRefreshAvailable = true;
            IsBusy = false;
            Visibility = true;
            // Taken from the final filtered array, so filters that remove every flight also show
            // the no-flights state.
            NoFlightsVisibility = !flights.Any();
        }

        /// <summary>
        /// Each bound is moved, and its thumb reset to it, only when the bound changed, so a chosen
        /// range survives reloads that yield the same bounds. The maximum is set before the upper
        /// value because the upper setter clamps to it, and the minimum before the lower value for
        /// the same reason.
        /// </summary>
        private void UpdateDepartureDateRangeBounds(int lowerBound, int upperBound)
        {
            if (DepartureTimeMaximumValue != upperBound)
            {
                DepartureTimeMaximumValue = upperBound;
                DepartureTimeUpperValue = upperBound;
            }

            if (DepartureTimeMinimumValue != lowerBound)
            {
                DepartureTimeMinimumValue = lowerBound;
                DepartureTimeLowerValue = lowerBound;
            }
        }

        #endregion
    }
}
