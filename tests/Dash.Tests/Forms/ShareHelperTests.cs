using System;
using System.Linq;
using Dash.Common.Localization.Resources;
using Dash.Data.Models.Dto;
using Dash.Data.Models.Interfaces;
using Dash.Forms.Helpers;
using Xunit;

namespace Dash.Tests.Forms
{
    public class ShareHelperTests
    {
        private static ISegment Flight() => FakeSegment.With(
            ("SegmentType", "flight"), ("Title", "AA 100 Chicago to Tokyo"), ("ShortTitle", "AA 100"), ("VendorCodeIcao", "AAL"),
            ("Start", new SegmentStart { IcaoCode = "KORD", Description = "O'Hare International" }), ("End", new SegmentEnd { IcaoCode = "RJAA" }),
            ("StartDate", new DateTime(2024, 5, 1, 9, 30, 0)), ("EndDate", new DateTime(2024, 5, 2, 13, 5, 0)),
            ("StartDateUtc", new DateTime(2024, 5, 1, 14, 30, 0, DateTimeKind.Utc)), ("EndDateUtc", new DateTime(2024, 5, 2, 4, 5, 0, DateTimeKind.Utc)),
            ("StartFormattedDate", "May 1, 2024"), ("StartTime", "9:30 AM"), ("EndFormattedDate", "May 2, 2024"), ("EndTime", "1:05 PM"),
            ("DepartureTerminal", "T3"), ("DepartureGate", "H6"), ("ArrivalGate", LocalizedStrings.NA), ("PhoneNumber", LocalizedStrings.NA),
            ("Seat", "12A"), ("Footer", new BaseFooter[] { new BaseFooter { Title = "Confirmation", Value = "XYZ123" } }));

        private static ISegment Hotel() => FakeSegment.With(
            ("SegmentType", "hotel"), ("Title", "Park Hyatt"), ("CompleteAddress", "3-7-1 Nishi-Shinjuku"), ("PhoneNumber", "+81 3-5322-1234"),
            ("Start", new SegmentStart()), ("StartDate", new DateTime(2024, 5, 2)), ("EndDate", new DateTime(2024, 5, 4)),
            ("StartDateUtc", new DateTime(2024, 5, 2)), ("EndDateUtc", new DateTime(2024, 5, 4)),
            ("StartFormattedDate", "May 2, 2024"), ("EndFormattedDate", "May 4, 2024"));

        private static string[] Lines(string text) => text.Split(Environment.NewLine);

        [Fact]
        public void ItineraryTextNamesTheStepsBySegmentKindAndTracksFlights()
        {
            Assert.Equal(new[]
            {
                LocalizedStrings.TripItinerary, "------------------------", "AA 100 Chicago to Tokyo",
                LocalizedStrings.Depart, "May 1, 2024 9:30 AM", LocalizedStrings.Arrive, "May 2, 2024 1:05 PM",
                LocalizedStrings.DepartureGate, "T3 H6",
                LocalizedStrings.TrackMyFlight, "https://flightaware.com/live/flight/AAL100/history/20240501/1430Z/KORD/RJAA", "",
            }, Lines(ShareHelper.BuildItineraryText(Flight(), sharing: true)));

            var ownCopy = ShareHelper.BuildItineraryText(Flight(), sharing: false);
            Assert.Contains(string.Join(Environment.NewLine, "Confirmation", "XYZ123", LocalizedStrings.Seat, "12A"), ownCopy);

            Assert.Equal(new[]
            {
                LocalizedStrings.TripItinerary, "------------------------", "Park Hyatt",
                LocalizedStrings.Address, "3-7-1 Nishi-Shinjuku", LocalizedStrings.PhoneNumber, "+81 3-5322-1234",
                LocalizedStrings.CheckIn, "May 2, 2024 ", LocalizedStrings.CheckOut, "May 4, 2024 ", "",
            }, Lines(ShareHelper.BuildItineraryText(Hotel(), sharing: true)));
        }

        [Fact]
        public void CalendarFileHasOneEventPerSegmentTimedInUtcOrAllDay()
        {
            var lines = Lines(ShareHelper.CreateCalendarStringFile(new[] { Flight(), Hotel() }));

            Assert.Equal(2, lines.Count(line => line == "BEGIN:VEVENT"));
            Assert.Contains("DTSTART;TZID=UTC:20240501T143000", lines);
            Assert.Contains("DTEND;TZID=UTC:20240502T040500", lines);
            Assert.Contains("LOCATION:O'Hare International", lines);
            Assert.Contains("DTSTART;VALUE=DATE:20240502", lines);
            Assert.Contains("DTEND;VALUE=DATE:20240504", lines);
            Assert.Contains("SUMMARY:Park Hyatt", lines);
            Assert.Contains("LOCATION:3-7-1 Nishi-Shinjuku", lines);
            Assert.Contains(lines, line => line.StartsWith("DESCRIPTION:" + LocalizedStrings.TripItinerary + " ------------------------ AA 100 Chicago to Tokyo " + LocalizedStrings.Depart));
        }
    }
}
