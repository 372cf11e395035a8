/*
 * Lets the user pick segments of a trip, or one given segment, and share them either as plain text
 * or as calendar events. The constructor loads every segment of the trip, or just the single
 * segment when one is passed. It marks each one selected and groups them by start time for
 * display. ShareCommand collects the still-selected segments and routes them by comparing
 * ShareOption with the localized option labels.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using Dash.Common.Localization.Resources;
using Dash.Data.Models.Dto;
using Dash.Data.Models.Interfaces;
using Dash.Forms.Helpers;
using Dash.Util;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Dash.Forms.ViewModels
{
    public class ShareTripsPageViewModel : BaseViewModel
    {
        public ITrip Trip { get; }
        public ISegment Segment { get; }

        public string ShareOption { get; set; }

        public ObservableRangeCollection<ObservableGrouping<DateTime, ISegment>> SegmentsGrouped { get; } = new ObservableRangeCollection<ObservableGrouping<DateTime, ISegment>>();
        public ObservableRangeCollection<ISegment> SegmentsList { get; } = new ObservableRangeCollection<ISegment>();

        public ICommand ShareCommand { get; }

        public ShareTripsPageViewModel(ITrip trip = null, ISegment segment = null)
        {
            Trip = trip;
            Segment = segment;
            ShareCommand = new Command(ExecuteShare);
            if (Segment is null)
            {
                GetTrips();
            }
            else
            {
                GetSegment();
            }
        }

        /// <summary>
        /// The selection is read before the busy check. With nothing selected, an alert asks for a
        /// choice. A ShareOption that matches neither localized label shares nothing and only
        /// clears IsBusy.
        /// </summary>
        private async void ExecuteShare()
        {
            var selectedSegments = SegmentsList.Where(e => e.IsSelected).ToArray();
            if (IsBusy) { return; }
            IsBusy = true;

            if (!selectedSegments.Any())
            {
                await AlertAdapter.DisplayAlertAsync(LocalizedStrings.PleaseMakeSelection);
                IsBusy = false;
            }
            else
            {
                if (ShareOption == LocalizedStrings.Text)
                {
                    await ShareTextAsync(selectedSegments);
                }
                else if (ShareOption == LocalizedStrings.CalendarEvents)
                {
                    await ShareCalendarEventsAsync(selectedSegments);
                }

                IsBusy = false;
            }
        }

        /// <summary>
        /// The overlay covers only the text building and is hidden before the system share sheet
        /// opens. Any failure is reported and the generic error alert is shown.
        /// </summary>
        private static async Task ShareTextAsync(ISegment[] segments)
        {
            try
            {
                HeadsUpDisplay.Instance.ShowLoadingMessage();

                var shareText = BuildShareText(segments);

                HeadsUpDisplay.Instance.Hide();

                await ShareHelper.ShareTextAsync(shareText);
            }
            catch (Exception e)
            {
                ExceptionHandler.Instance.SendInBackground(e);
                await AlertAdapter.DisplayAlertAsync(LocalizedStrings.AnUnknownErrorOccurred);
            }
        }

        private async Task ShareCalendarEventsAsync(ISegment[] segments)
        {
            // Calendar export needs storage write permission. Granted shares the events, Unknown
            // ends quietly, and any other status, such as Denied, shows an alert naming external
            // storage.
            var status = await PermissionsAdapter.ObtainPermissionStatusAsync<Permissions.StorageWrite>();
            switch (status)
            {
                case PermissionStatus.Granted:
                    await ShareHelper.Instance.ShareCalendarEventsAsync(segments);
                    break;
                case PermissionStatus.Unknown:
                    break;
                default:
                    string accessDenied = string.Format(LocalizedStrings.AccessDeniedFormat, LocalizedStrings.ExternalStorage);
                    await AlertAdapter.DisplayAlertAsync(string.Format(LocalizedStrings.ThisFeatureRequiresAccessFormat, LocalizedStrings.ExternalStorage), LocalizedStrings.OK, accessDenied);
                    break;
            }

            IsBusy = false;
        }

        private void GetTrips()
        {
            IsBusy = true;

            if (Trip is null)
            {
                return;
            }

            // Every segment starts selected, so sharing straight away includes the whole trip.
            foreach (var segment in Trip.Segments)
            {
                segment.IsSelected = true;
                SegmentsList.Add(segment);
            }
            // Groups are keyed by the full StartDate value, so two segments share a group only
            // when their start times are exactly equal. Ordering first keeps the groups in time
            // order.
            var groupedSegments = SegmentsList
                .OrderBy(segment => segment.StartDate)
                .GroupBy(segment => segment.StartDate)
                .Select(segmentGroup => new ObservableGrouping<DateTime, ISegment>(segmentGroup.Key, segmentGroup));
            SegmentsGrouped.Reset(groupedSegments);
            IsBusy = false;
        }

        private void GetSegment()
        {
            IsBusy = true;

            if (Segment is null)
            {
                return;
            }

            Segment.IsSelected = true;
            SegmentsList.Add(Segment);
            var groupedSegments = SegmentsList
                .OrderBy(segment => segment.StartDate)
                .GroupBy(segment => segment.StartDate)
                .Select(segmentGroup => new ObservableGrouping<DateTime, ISegment>(segmentGroup.Key, segmentGroup));
            SegmentsGrouped.Reset(groupedSegments);
            IsBusy = false;
        }

        /// <summary>
        /// Each segment's itinerary text is followed by a blank line, so two segments give text,
        /// blank line, text, blank line.
        /// </summary>
        private static string BuildShareText(ISegment[] selectedSegments)
        {
            var builder = new StringBuilder();

            foreach (var segment in selectedSegments)
            {
                var segmentInfo = ShareHelper.BuildItineraryText(segment, true);
                builder.AppendLine(segmentInfo);
                builder.AppendLine();
            }

            return builder.ToString();
        }
    }
}
