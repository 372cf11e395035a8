/*
 * Lets the user pick a device calendar and a set of segments, then writes the chosen segments as
 * events through the ICalendarStore dependency service. The constructor starts loading calendars
 * and groups the given segments by start date, all preselected. LoadCalendarsAsync fills Calendars
 * on the main thread and preselects the saved default, or posts NoCalendarsMessage when there are
 * none. CreateCalendarEventsAsync, bound to CreateCalendarEventsCommand, checks calendar write
 * permission and the selection, then creates the events. It stores the chosen calendar's Id as the
 * default for the next load.
 */
using Dash.Common.Localization.Resources;
using Dash.Data;
using Dash.Data.Models;
using Dash.Data.Models.Interfaces;
using Dash.Forms.DependencyServices;
using Dash.Forms.Helpers;
using Dash.Util;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

using Xamarin.Forms;
using Xamarin.Essentials;


namespace Dash.Forms.ViewModels
{
    public class AddToCalendarPageViewModel : BaseViewModel
    {
        #region Private_Properties

        private static readonly ICalendarStore _calendarStore = DependencyService.Get<ICalendarStore>();
        private readonly INavigation _navigation;

        #endregion Private_Properties

        #region Public_Properties

        /// <summary>
        /// MessagingCenter message name that LoadCalendarsAsync sends, with this view model as
        /// sender, when the store returns null or no calendars.
        /// </summary>
        public const string NoCalendarsMessage = "NoCalendars";

        public ObservableRangeCollection<Calendar> Calendars { get; } = new ObservableRangeCollection<Calendar>();

        public ObservableRangeCollection<ObservableGrouping<DateTime, ISegment>> Segments { get; } = new ObservableRangeCollection<ObservableGrouping<DateTime, ISegment>>();

        #endregion Public_Properties

        #region Public_Constructors

        public AddToCalendarPageViewModel(INavigation navigation, ISegment[] segments)
        {
            _navigation = navigation;
            CreateCalendarEventsCommand = new Command(CreateCalendarEventsAsync);

            LoadCalendarsAsync();

            if (segments != null)
            {
                IsBusy = true;
                foreach (var segment in segments)
                    segment.IsSelected = true;

                // Segments are sorted and grouped by their exact StartDate value, so two segments
                // share a group only when those values are equal, time of day included.
                var groupedSegments = segments
                    .OrderBy(segment => segment.StartDate)
                    .GroupBy(segment => segment.StartDate)
                    .Select(segmentGroup => new ObservableGrouping<DateTime, ISegment>(segmentGroup.Key, segmentGroup));

                Segments.Reset(groupedSegments);

                IsBusy = false;
            }
        }

        #endregion Public_Constructors

        #region Public_Commands

        public ICommand CreateCalendarEventsCommand { get; }

        #endregion Public_Commands

        #region Private_Methods

        /// <summary>
        /// Stops CreateCalendarEventsAsync from starting again while an earlier run is still
        /// creating events.
        /// </summary>
        private bool _isBuildingCalendarEvent;
		private Data.Models.Calendar _selectedCalendar;

		public Data.Models.Calendar SelectedCalendar
		{
			get => _selectedCalendar;
			set => SetProperty(ref _selectedCalendar, value);
		}

		private async void CreateCalendarEventsAsync()
        {
            if (_isBuildingCalendarEvent)
                return;

			// Permission is checked before the busy flag is set, so a denied request leaves the
			// command free to run again.
			if (await Helpers.PermissionsAdapter.ObtainPermissionStatusAsync<Permissions.CalendarWrite>() != PermissionStatus.Granted)
			{
				await AlertAdapter.DisplayAlertAsync(string.Format(LocalizedStrings.AccessDeniedFormat, LocalizedStrings.Calendar));
				return;
			}

			try
			{
                _isBuildingCalendarEvent = true;
                // Flattens the date groups and keeps only the segments still marked selected.
                var selectedSegments = Segments.SelectMany(group => group).Where(e => e.IsSelected).ToArray();
				if (!selectedSegments.Any() || SelectedCalendar == null)
				{
					await AlertAdapter.DisplayAlertAsync(LocalizedStrings.PleaseMakeSelection);
                    _isBuildingCalendarEvent = false;
                    return;
				}

				HeadsUpDisplay.Instance.ShowLoadingMessage();

                await _calendarStore.CreateCalendarEventsAsync(_navigation, SelectedCalendar, selectedSegments);

                Helpers.Settings.DefaultCalendarId = SelectedCalendar.Id;
			}
			catch (Exception ex)
			{
				ExceptionHandler.Instance.SendInBackground(ex);
                HeadsUpDisplay.Instance.Hide();
				AlertAdapter.DisplayToast(LocalizedStrings.AnUnknownErrorOccurred);
                return;
			}
            finally
            {
                // The finally block runs on every exit from the try, including the no-selection
                // return and the catch path. So the flag is always cleared and the analytics event
                // is recorded in each of those cases.
                HeadsUpDisplay.Instance.Hide();
                _isBuildingCalendarEvent = false;
                AnalyticsTracker.Instance.TrackEvent("calendar_events_added");
            }
        }

        private async Task LoadCalendarsAsync()
        {
            var defaultCalendarId = Helpers.Settings.DefaultCalendarId;

            // A null result from the store is treated the same as an empty list.
            var calendars = (await _calendarStore.GetCalendarsAsync(_navigation))?.ToArray() ?? new Calendar[0];
            if (calendars.Length == 0)
            {
                MessagingCenter.Send(this, NoCalendarsMessage);
                return;
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                Calendars.Reset(calendars);
                // Prefers the calendar whose Id matches the saved default; otherwise it takes the
                // first, which cannot fail because the array was checked to be non-empty above.
                SelectedCalendar = calendars.FirstOrDefault(cal => cal.Id == defaultCalendarId) ?? calendars.First();
            });
        }
		#endregion Private_Methods
	}
}
