/*
 * Exposes one rail segment's times, dates, stations, banner and ordered footer items as bindable
 * properties for a detail page. The constructor stores the segment, copies it into the properties
 * through LoadData and wires two commands. Refresh fetches trips from the remote source and finds
 * the same segment again by trip and segment id. If it is still a rail segment, refresh swaps it
 * in and reruns LoadData. The alert command shows the text carried by a BaseAlert parameter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using Dash.Data;
using Dash.Data.Models.Dto;
using Dash.Data.Models.Interfaces;
using Dash.Forms.Helpers;
using Xamarin.Forms;

namespace Dash.Forms.ViewModels
{
    public class TrainDetailPageViewModel : BaseViewModel
    {
        #region Private Fields

        /// <summary>
        /// The segment being shown; refresh replaces it, so LoadData always reads the latest match.
        /// </summary>
        private ISegment _segment;
        /// <summary>
        /// Created anew on each refresh, and its token is passed to the sync call.
        /// </summary>
        private CancellationTokenSource _cts;
        private string _departureTime;
        private string _startFormattedDate;
        private string _arrivalTime;
        private string _endFormattedDate;
        private string _bannerTitle;
        private string _bannerUrl;
        private string _departureStation;
        private string _arrivalStation;

        #endregion
        
        #region Constructor

        public TrainDetailPageViewModel(ISegment trainDetail)
        {
            _segment = trainDetail;
            LoadData();

            RefreshCommand = new Command(ExecuteRefreshCommand);
            DisplayAlertCommand = new Command(ExecuteDisplayAlertCommand);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Holds the footer items sorted by Position, and LoadData replaces its contents as a
        /// whole.
        /// </summary>
        public ObservableRangeCollection<BaseFooter> InfoList { get; } = new ObservableRangeCollection<BaseFooter>();

        /// <summary>
        /// The command to refresh the list
        /// </summary>
        public ICommand RefreshCommand { get; }

        /// <summary>
        /// Command to display an alert
        /// </summary>
        public ICommand DisplayAlertCommand { get; }

        /// <summary>
        /// Departure time
        /// </summary>
        public string DepartureTime
        {
            get => _departureTime;
            set => SetProperty(ref _departureTime, value);
        }

        /// <summary>
        /// Departure date
        /// </summary>
        public string StartFormattedDate
        {
            get => _startFormattedDate;
            set => SetProperty(ref _startFormattedDate, value);
        }

        /// <summary>
        /// Arrival time
        /// </summary>
        public string ArrivalTime
        {
            get => _arrivalTime;
            set => SetProperty(ref _arrivalTime, value);
        }

        /// <summary>
        /// Arrival date
        /// </summary>
        public string EndFormattedDate
        {
            get => _endFormattedDate;
            set => SetProperty(ref _endFormattedDate, value);
        }

        /// <summary>
        /// Banner title
        /// </summary>
        public string BannerTitle
        {
            get => _bannerTitle;
            set => SetProperty(ref _bannerTitle, value);
        }

        /// <summary>
        /// Banner image url
        /// </summary>
        public string BannerUrl
        {
            get => _bannerUrl;
            set => SetProperty(ref _bannerUrl, value);
        }

        /// <summary>
        /// Departure station
        /// </summary>
        public string DepartureStation
        {
            get => _departureStation;
            set => SetProperty(ref _departureStation, value);
        }

        /// <summary>
        /// Arrival station
        /// </summary>
        public string ArrivalStation
        {
            get => _arrivalStation;
            set => SetProperty(ref _arrivalStation, value);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Load data
        /// </summary>
        private void LoadData()
        {
            // With a null segment every property keeps its default and InfoList stays as it was.
            if(_segment == null)
                return;
            
            DepartureTime = _segment.StartTime;
            ArrivalTime = _segment.EndTime;
            StartFormattedDate = _segment.StartFormattedDate;
            EndFormattedDate = _segment.EndFormattedDate;
            DepartureStation = _segment.Start?.Description;
            ArrivalStation = _segment.End?.Description;

            // Falls back to a bundled train image when the segment's banner URL is null or empty,
            // so the banner always has a source.
            BannerUrl = !string.IsNullOrEmpty(_segment.BannerUrl) ? _segment.BannerUrl : "im_train.png";
            BannerTitle = _segment.Description;
            // Returning here leaves InfoList with whatever it held before, so after a refresh that
            // removes the footer, the earlier items remain listed.
            if (_segment.Footer == null) 
                return;
            
            var list = new List<BaseFooter>();
            // Drops entries keyed "connectingFlight" and sorts the rest by ascending Position, so
            // positions 3, 1, 2 are listed as 1, 2, 3. OrderBy is stable, so items with equal
            // positions keep their source order.
            foreach (var item in _segment.Footer.Where(x => x.Key != "connectingFlight").OrderBy(x => x.Position).ToList())
            {
                // Each item is linked back to this segment before the list is bound.
                item.Parent = _segment;
                list.Add(item);
            }
            // Reset replaces the collection's contents with the new list.
            InfoList.Reset(list);
        }

        /// <summary>
        /// Executes the refresh command
        /// </summary>
        private async void ExecuteRefreshCommand(object parameter)
        {
            IsBusy = true;
            _cts = new CancellationTokenSource();
            var token = _cts.Token;
            
            // A segment with no parent trip skips the sync entirely, and the busy flag goes true
            // then false without any change.
            var oldTrip = _segment.Parent;
            if (oldTrip != null)
            {
                // Forces a remote fetch, and the updated trips are then read from
                // DataCache.Instance rather than from this call's result.
                await DataSyncManager.GetTripsUpdatedAsync(token, DataSourceOptions.Remote);

                var trips = DataCache.Instance.Trips;
                if (trips != null)
                {
                    // The current trip is held separately on the cache, so it is matched by its
                    // type, while any other trip is matched by TripId.
                    ITrip updatedTrip = oldTrip is CurrentTrip
                        ? (ITrip)trips.CurrentTrip
                        : trips.Trips.FirstOrDefault(t => t.TripId == oldTrip.TripId);
                    var updatedSegment = updatedTrip?.Segments?.FirstOrDefault(s => s.SegmentId == _segment.SegmentId);
                    // Only a segment that is still rail replaces the shown one; if it vanished or
                    // changed type, the page keeps the old data.
                    if (updatedSegment != null && updatedSegment.SegmentType == "rail")
                    {
                        _segment = updatedSegment;
                        LoadData();
                    }
                }
            }

            IsBusy = false;
        }

        private static async void ExecuteDisplayAlertCommand(object parameter)
        {
            // Ignores any parameter that is not a BaseAlert, and any alert whose text is null,
            // empty or whitespace.
            if (!(parameter is BaseAlert alert) || string.IsNullOrWhiteSpace(alert.Value))
            {
                return;
            }

            await AlertAdapter.DisplayAlertAsync(alert.Value);
        }

        #endregion
    }
}
