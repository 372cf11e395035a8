/*
 * Shows the detail of one alternative itinerary. The constructor points each flight of the given
 * collection back to that collection through Parent and fills InfoList with those flights. It also
 * keeps the first and last flight, so the Start and End properties describe the departure and
 * arrival of the whole trip.
 */
using System.Collections.Generic;
using System.Linq;
using Dash.Data.Models.Dto;

namespace Dash.Forms.ViewModels
{
    public class AlternateFlightsDetailPageViewModel : BaseViewModel
    {
        private readonly Flight _startFlight, _endFlight;

        public ObservableRangeCollection<Flight> InfoList { get; } = new ObservableRangeCollection<Flight>();

        public AlternateFlightsDetailPageViewModel(FlightCollection flightsCollection)
        {
            var list = new List<Flight>();

            foreach (var f in flightsCollection.Flights)
            {
                f.Parent = flightsCollection;
                list.Add(f);
            }

            // First and Last throw InvalidOperationException when the collection holds no flights.
            _startFlight = list.First();
            _endFlight = list.Last();

            InfoList.Reset(list);
        }

        #region binding properties

        private bool _bannerVisibility;
        public bool BannerVisibility
        {
            get { return _bannerVisibility; }
            set { SetProperty(ref _bannerVisibility, value); }
        }

        private string _bannerImage;
        public string BannerImage
        {
            get { return _bannerImage; }
            set { SetProperty(ref _bannerImage, value); }
        }

        /// <summary>
        /// These are computed from flights fixed at construction, so they raise no change
        /// notification.
        /// </summary>
        public string StartTime => _startFlight.StartTimeFormatted;
        public string StartDate => _startFlight.StartDateFormatted;
        public string StartAirport => _startFlight.StartAirport.Airport;

        public string EndTime => _endFlight.EndTimeFormatted;
        public string EndDate => _endFlight.EndDateFormatted;
        public string EndAirport => _endFlight.EndAirport.Airport;

        private string _heroIcon;
        public string HeroIcon
        {
            get { return _heroIcon; }
            set { SetProperty(ref _heroIcon, value); }
        }
        #endregion
    }
}
