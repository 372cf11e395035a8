using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Dash.Common.Localization.Resources;
using Dash.Data.Models;
using Dash.Data.Models.Dto;
using Dash.Data.Models.Interfaces;
using Dash.Forms.DependencyServices;
using Dash.Util;
using Dash.Util.Helpers;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace Dash.Forms.Helpers
{
    /// <summary>
    /// Instance methods rely on the two services passed to the constructor, while the static
    /// helpers work without any instance.
    /// </summary>
    public class ShareHelper
    {
        /// <summary>
        /// Written under the title line of every itinerary text.
        /// </summary>
        private const string TRIP_TEXT_SEPARATOR = "------------------------";
        readonly ICalendarStore _calendarProvider;
        readonly IEmailComposer _emailComposer;

        static ShareHelper _instance;
        /// <summary>
        /// Created on first access through the parameterless constructor, which resolves both
        /// services from the Xamarin.Forms DependencyService.
        /// </summary>
        public static ShareHelper Instance => _instance ?? (_instance = new ShareHelper());

        ShareHelper() : this(DependencyService.Get<ICalendarStore>(), DependencyService.Get<IEmailComposer>())
        {
        }

        ShareHelper(ICalendarStore calendarProvider, IEmailComposer emailComposer)
        {
            _calendarProvider = calendarProvider;
            _emailComposer = emailComposer;
        }

        internal static async System.Threading.Tasks.Task<bool> CopyToClipboardAsync(string value)
        {
            var done = false;

            // Null, empty or whitespace-only text returns false without showing any toast.
            if (!string.IsNullOrWhiteSpace(value))
            {
                try
                {
                    await Xamarin.Essentials.Clipboard.SetTextAsync(value);
                    done = true;
                }
                catch (Exception ex)
                {
                    done = false;
                    // The text being copied is attached to the exception's Data so that the
                    // background report carries it.
                    ex.Data.Add("text to copy", value);
                    ExceptionHandler.Instance.SendInBackground(ex);
                }

                // A non-blank call always shows one toast: the copied message when the platform
                // call returned, and the generic error otherwise.
                AlertAdapter.DisplayToast(done ? LocalizedStrings.CopiedToClipboard : LocalizedStrings.AnUnknownErrorOccurred);
            }

            return done;
        }

        internal async System.Threading.Tasks.Task<bool> ShareCalendarEventsAsync(ISegment[] segments)
        {
            var shared = false;

            // A null or empty array, or a missing calendar service, returns false with no alert
            // and no analytics event.
            if (segments != null && segments.Any() && _calendarProvider != null)
            {
                try
                {
                    shared = await _calendarProvider.ShareCalendarEventAsync(segments);
                }
                catch (Exception ex)
                {
                    ExceptionHandler.Instance.SendInBackground(ex);
                    // After an exception, shared stays false, so the user sees an alert and no
                    // analytics event is logged.
                    await AlertAdapter.DisplayAlertAsync(LocalizedStrings.AnUnknownErrorOccurred);
                }

                if (shared)
                {
                    AnalyticsTracker.Instance.TrackEvent("share", "calendar_file");
                }
            }

            return shared;
        }

        internal void ComposeEmail(Email email)
        {
            _emailComposer.ComposeEmail(email);
        }

        internal static async System.Threading.Tasks.Task<bool> ShareTextAsync(string text)
        {
            var shared = false;

            // Uses IsNullOrEmpty, unlike the clipboard method, so whitespace-only text still
            // reaches the share sheet.
            if (!string.IsNullOrEmpty(text))
            {
                try
                {
                    await Xamarin.Essentials.Share.RequestAsync(text);
                    shared = true;
                }
                catch (Exception ex)
                {
                    shared = false;
                    ExceptionHandler.Instance.SendInBackground(ex);
                    await AlertAdapter.DisplayAlertAsync(LocalizedStrings.AnUnknownErrorOccurred);
                }

                if (shared)
                {
                    AnalyticsTracker.Instance.TrackEvent("share", "plaintext");
                }
            }

            return shared;
        }

        /// <summary>
        /// Builds a multi-line itinerary: the title and separator, then each field as a label line
        /// followed by a value line, skipping fields that are blank or not available. When sharing
        /// is true, footer entries and the seat are left out. Flight segments add terminal/gate
        /// lines and a tracking link whatever the value of sharing. A null segment gives an empty
        /// string.
        /// </summary>
        public static string BuildItineraryText(ISegment segment, bool sharing)
        {
            if (segment == null)
            {
                return string.Empty;
            }

            // Without a description, the generic itinerary heading is used; otherwise the
            // localized format receives Description and then FormattedDate as its two arguments.
            var title = string.IsNullOrWhiteSpace(segment.Description) ? LocalizedStrings.TripItinerary : string.Format(LocalizedStrings.TripItineraryFormat, segment.Description, segment.FormattedDate);

            var builder = new StringBuilder();
            builder.AppendLine(title);
            builder.AppendLine(TRIP_TEXT_SEPARATOR);

            if (!string.IsNullOrWhiteSpace(segment.Title))
            {
                builder.AppendLine(segment.Title);
            }

            if (!StringExtensions.IsNullWhiteSpaceOrNotAvailable(segment.CompleteAddress))
            {
                builder.AppendLine(LocalizedStrings.Address);
                builder.AppendLine(segment.CompleteAddress);
            }

            if (!StringExtensions.IsNullWhiteSpaceOrNotAvailable(segment.PhoneNumber))
            {
                builder.AppendLine(LocalizedStrings.PhoneNumber);
                builder.AppendLine(segment.PhoneNumber);
            }

            string startType;
            string endType;
            // Hotels are labelled check-in/check-out, car rentals and limos pick-up/drop-off, and
            // any other type, including flight, depart/arrive.
            switch (segment.SegmentType)
            {
                case "hotel":
                    startType = LocalizedStrings.CheckIn;
                    endType = LocalizedStrings.CheckOut;
                    break;
                case "car_rental":
                case "limo":
                    startType = LocalizedStrings.PickUp;
                    endType = LocalizedStrings.DropOff;
                    break;
                default:
                    startType = LocalizedStrings.Depart;
                    endType = LocalizedStrings.Arrive;
                    break;
            }

            // Start and end lines are always written, even when parts are empty; for example, an
            // empty StartTime leaves a trailing space after the date.
            var startFormatted = $"{segment.StartFormattedDate} {segment.StartTime}";
            var endFormatted = $"{segment.EndFormattedDate} {segment.EndTime}";
            builder.AppendLine(startType);
            builder.AppendLine(startFormatted);
            builder.AppendLine(endType);
            builder.AppendLine(endFormatted);

            // Footer and seat appear only in the non-sharing text, and CreateCalendarStringFile
            // passes true, so calendar descriptions never contain them.
            if (!sharing)
            {
                if (segment.Footer != null)
                {
                    foreach (var obj in segment.Footer)
                    {
                        if (!StringExtensions.IsNullWhiteSpaceOrNotAvailable(obj.Value))
                        {
                            // Footer titles go through the Localizer, while values are written
                            // unchanged.
                            builder.AppendLine(Localizer.Instance.Translate(obj.Title));
                            builder.AppendLine(obj.Value);
                        }
                    }
                }
                
                if (!StringExtensions.IsNullWhiteSpaceOrNotAvailable(segment.Seat))
                {
                    builder.AppendLine(LocalizedStrings.Seat);
                    builder.AppendLine(segment.Seat);
                }
            }

            if (segment.SegmentType == "flight")
            {
                // For example, a null terminal with gate "12" gives "12"; if both are blank the
                // result is null, and the whitespace check skips it.
                var departureTerminalOrGateValue = FormatGateInfo(segment.DepartureTerminal, segment.DepartureGate);

                if (!string.IsNullOrWhiteSpace(departureTerminalOrGateValue))
                {
                    builder.AppendLine(LocalizedStrings.DepartureGate);
                    builder.AppendLine(departureTerminalOrGateValue);
                }

                var arrivalTerminalOrGateValue = FormatGateInfo(segment.ArrivalTerminal, segment.ArrivalGate);

                if (!string.IsNullOrWhiteSpace(arrivalTerminalOrGateValue))
                {
                    builder.AppendLine(LocalizedStrings.ArrivalGate);
                    builder.AppendLine(arrivalTerminalOrGateValue);
                }

                // Null when a required code or the flight number is missing, in which case the
                // tracking block is omitted.
                var trackingLink = GetFlightAwareUrl(segment);
                if (!string.IsNullOrEmpty(trackingLink))
                {
                    builder.AppendLine(LocalizedStrings.TrackMyFlight);
                    builder.AppendLine(trackingLink);
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Joins terminal and gate with a space and trims, so a missing part leaves no stray space.
        /// Returns null when both parts are blank or not available.
        /// </summary>
        private static string FormatGateInfo(string terminal, string gate)
        {
            string totalGateValue = null;
            if (!StringExtensions.IsNullWhiteSpaceOrNotAvailable(terminal) || !StringExtensions.IsNullWhiteSpaceOrNotAvailable(gate))
            {
                totalGateValue = $"{terminal} {gate}".Trim();
            }

            return totalGateValue;
        }

        private static string BuildItineraryTextWithOutLineBreaks(ISegment segment, bool sharing)
        {
            if (segment == null)
            {
                return string.Empty;
            }

            // AppendLine wrote Environment.NewLine, so replacing it turns the itinerary into one
            // line with fields separated by spaces.
            return BuildItineraryText(segment, sharing).Replace(Environment.NewLine, " ");
        }

        /// <summary>
        /// Escapes text for an iCalendar property value. The backslash is doubled first so that the
        /// backslashes added for ';' and ',' are not doubled again. "\r\n" is replaced before a
        /// lone "\n" or "\r" so that a CRLF becomes a single "\n" escape rather than two. For
        /// example, "a,b;c" becomes "a\,b\;c", and null becomes empty.
        /// </summary>
        private static string EscapeCalendarText(string value)
        {
            return (value ?? string.Empty).Replace("\\", "\\\\").Replace(";", "\\;").Replace(",", "\\,")
                .Replace("\r\n", "\\n").Replace("\n", "\\n").Replace("\r", "\\n");
        }

        /// <summary>
        /// Builds one VCALENDAR text with one VEVENT per segment, each preceded by its own UTC
        /// VTIMEZONE block. Every event gets a fresh GUID as its UID, so exporting the same segment
        /// twice yields two distinct events.
        /// </summary>
        public static string CreateCalendarStringFile(IEnumerable<ISegment> segments)
        {
            var calendarFileBuilder = new StringBuilder();

            calendarFileBuilder.AppendLine("BEGIN:VCALENDAR");
            calendarFileBuilder.AppendLine("VERSION:2.0");
            calendarFileBuilder.AppendLine("PRODID:-//BriraTro Inc.//Dash//EN");
            calendarFileBuilder.AppendLine("X_WR_TIMEZONE:UTC");

            foreach (var segment in segments)
            {
                var eventDescription = BuildItineraryTextWithOutLineBreaks(segment, true);

                var startDate = segment.StartDateUtc; //Make the time to be the same as the trip times.
                var startDateString = startDate.ToString("yyyyMMddTHHmmss");

                var endDate = segment.EndDateUtc; //Make the time to be the same as the trip times.
                var endDateString = endDate.ToString("yyyyMMddTHHmmss");

                calendarFileBuilder.AppendLine("BEGIN:VTIMEZONE");
                calendarFileBuilder.AppendLine("TZID:UTC");
                calendarFileBuilder.AppendLine("END:VTIMEZONE");

                calendarFileBuilder.AppendLine("BEGIN:VEVENT");

                // The summary falls back from Title to Description to the localized not-available
                // text.
                var eventSummary = !string.IsNullOrWhiteSpace(segment.Title)
                                       ? segment.Title
                                       : (!string.IsNullOrEmpty(segment.Description)
                                              ? segment.Description
                                              : LocalizedStrings.NA);

                var uId = Guid.NewGuid();
                calendarFileBuilder.AppendLine($"UID:{uId}");

                // DTSTAMP is taken from the device's local clock at build time.
                var dtstamp = DateTime.Now.ToString("yyyyMMddTHHmmss");
                calendarFileBuilder.AppendLine("DTSTAMP:" + dtstamp);

                // All-day rule: when the local StartDate and EndDate both sit at hour 0 and minute
                // 0, the event gets date-only values in yyyyMMdd form. Any other time uses the UTC
                // timestamps formatted above.
                if (segment.StartDate.Hour == 0 && segment.StartDate.Minute == 0 && segment.EndDate.Hour == 0 && segment.EndDate.Minute == 0)
                {
                    calendarFileBuilder.AppendLine("DTSTART;VALUE=DATE:" + segment.StartDate.ToString("yyyyMMdd"));
                    calendarFileBuilder.AppendLine("DTEND;VALUE=DATE:" + segment.EndDate.ToString("yyyyMMdd"));
                }
                else
                {
                    calendarFileBuilder.AppendLine("DTSTART;TZID=UTC:" + startDateString);
                    calendarFileBuilder.AppendLine("DTEND;TZID=UTC:" + endDateString);
                }

                calendarFileBuilder.AppendLine("SUMMARY:" + EscapeCalendarText(eventSummary));

                // Location prefers the full address and falls back to the start point's
                // description; the LOCATION line is left out when that is empty too.
                var location = string.IsNullOrWhiteSpace(segment.CompleteAddress)
                                   ? segment.Start.Description
                                   : segment.CompleteAddress;
                if (!string.IsNullOrEmpty(location))
                {
                    calendarFileBuilder.AppendLine("LOCATION:" + EscapeCalendarText(location));
                }

                // The description is the sharing variant of the itinerary, flattened to one line
                // and then escaped.
                calendarFileBuilder.AppendLine("DESCRIPTION:" + EscapeCalendarText(eventDescription));

                calendarFileBuilder.AppendLine("END:VEVENT");
            }

            calendarFileBuilder.AppendLine("END:VCALENDAR");

            return calendarFileBuilder.ToString();
        }

        /// <summary>
        /// Flight aware Url to track flights
        /// </summary>
        /// <param name="segment">Segment containing flight info</param>
        /// <returns>flightaware url</returns>
        public static string GetFlightAwareUrl(ISegment segment)
        {
            string url = null;

            // Only flight segments with an ICAO carrier code qualify; anything else returns null.
            if (segment?.SegmentType == "flight" && !string.IsNullOrEmpty(segment.VendorCodeIcao))
            {
                // The flight number is the last space-separated token of ShortTitle; for example,
                // "XX 123" gives "123".
                var flightNumber = segment.ShortTitle?.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries).LastOrDefault();

                if (!string.IsNullOrEmpty(flightNumber) &&
                    !string.IsNullOrEmpty(segment.VendorCodeIcao) &&
                    !string.IsNullOrEmpty(segment.Start.IcaoCode) &&
                    !string.IsNullOrEmpty(segment.End.IcaoCode))
                {
                    // StartDateUtc is used unless it equals DateTime.MinValue, in which case
                    // StartDate is converted to UTC instead.
                    var startDate = segment.StartDateUtc != DateTime.MinValue ? segment.StartDateUtc : segment.StartDate.ToUniversalTime();
                    var departDate = startDate.ToString("yyyyMMdd");
                    // Hours and minutes are followed by a literal Z; for example, 14:05 gives
                    // "1405Z".
                    var departTime = startDate.ToString("HHmmZ");

                    // The path combines the carrier code joined to the flight number, the
                    // departure date and time, and the origin and destination ICAO codes.
                    url = $@"https://flightaware.com/live/flight/{segment.VendorCodeIcao}{flightNumber}/history/{departDate}/{departTime}/{segment.Start.IcaoCode}/{segment.End.IcaoCode}";
                }
            }

            return url;
        }
    }
}
