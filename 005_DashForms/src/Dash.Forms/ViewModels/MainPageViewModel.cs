/*
 * Tracks which main tab is showing through five bindable flags. Each flag is true only for its own
 * tab. OnFragmentPageChange sets all five together from a tab index, so a view can switch on the
 * current tab's content and switch off the rest.
 */
namespace Dash.Forms.ViewModels
{
    public class MainPageViewModel : BaseViewModel
    {
        private bool _isMyTripPageVisible;
        private bool _isAllTripsPageVisible;
        private bool _isAlertsPageVisible;
        private bool _isNewsPageVisible;
        private bool _isMoreSettingsPageVisible;

        public bool IsMyTripPageVisible
        {
            get => _isMyTripPageVisible;
            set => SetProperty(ref _isMyTripPageVisible, value);
        }

        public bool IsAllTripsPageVisible
        {
            get => _isAllTripsPageVisible;
            set => SetProperty(ref _isAllTripsPageVisible, value);
        }

        public bool IsAlertsPageVisible
        {
            get => _isAlertsPageVisible;
            set => SetProperty(ref _isAlertsPageVisible, value);
        }
        public bool IsNewsPageVisible
        {
            get => _isNewsPageVisible;
            set => SetProperty(ref _isNewsPageVisible, value);
        }
        public bool IsMoreSettingsPageVisible
        {
            get => _isMoreSettingsPageVisible;
            set => SetProperty(ref _isMoreSettingsPageVisible, value);
        }

        public void OnFragmentPageChange(int indexView)
        {
            // Passing TabIndex.News makes IsNewsPageVisible true and sets the other four false. An
            // index matching no tab leaves all five false.
            IsMyTripPageVisible = indexView == Navigator.TabIndex.MyTrip;
            IsAllTripsPageVisible = Navigator.TabIndex.AllTrips == indexView;
            IsAlertsPageVisible = Navigator.TabIndex.Alerts == indexView;
            IsNewsPageVisible = Navigator.TabIndex.News == indexView;
            IsMoreSettingsPageVisible = Navigator.TabIndex.More == indexView;
        }
    }
}
