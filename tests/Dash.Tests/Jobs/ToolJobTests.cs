/*
 * Checks the trip tools against the sample user's trips, with the phone placed at a fixed downtown
 * location passed as --location. Most tests open a segment's detail page or My Trip, open the
 * floating menu by its icon and tap a tool. The outcome is read from the screen, from the last
 * Shown line of one kind such as a dial or a url, or from the server's store.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Dash.Common.Localization.Resources;
using Dash.Tests.Host;
using Xunit;
using TestData = Dash.Tests.Data.DataStore;

namespace Dash.Tests.Jobs
{
    // The tools of a trip (its floating menu, the Tools page) and the app links; Alex of the sample data,
    // with the phone in downtown San Francisco, through the phone and the stand-in backend.
    [Collection(TestData.Name)]
    public sealed class ToolJobTests : System.IDisposable
    {
        /// <summary>
        /// Given as latitude,longitude. It is passed at the first start and again on Restart,
        /// because Restart takes its arguments anew.
        /// </summary>
        private const string Downtown = "37.7879,-122.4075";

        /// <summary>
        /// Each test gets its own instance, so each test starts its own app and backend, and
        /// Dispose stops them.
        /// </summary>
        private readonly AppDriver _app = AppDriver.StartWithBackend(true, "--location", Downtown);

        public void Dispose() => _app.Dispose();

        // A segment of the current trip (My Trip), with the floating menu of its page open.
        private void OpenSegmentMenu(string segment, string page)
        {
            // Waits for the row, taps it, waits for the page marker, then opens the floating menu.
            // Without the waits a tap could land on the previous page.
            _app.WaitFor(segment);
            _app.Tap(segment);
            _app.WaitFor(page);
            _app.Tap("ic_fab_open");
        }

        // The floating menu of My Trip (the current trip).
        private void OpenMyTripMenu()
        {
            _app.WaitFor("Sales kickoff and customer visits");
            _app.Tap("ic_fab_open");
        }

        /// <summary>
        /// Returns the newest Shown line of a kind, or null if there is none; "dial" matches lines
        /// starting "[dial] ".
        /// </summary>
        private string Shown(string kind) => _app.Shown.LastOrDefault(s => s.StartsWith("[" + kind + "] "));

        [Fact]
        public void AlternateFlightsFilterByDepartureTimeAndTheChosenFlightCallsTheAdvisor()
        {
            OpenSegmentMenu("Chicago (ORD) to San Francisco (SFO)", "== FlightDetailsPage ==");
            _app.Tap(LocalizedStrings.AlternateFlights);
            _app.WaitFor("10:10");
            Assert.Contains("7:40", _app.Screen());
            Assert.Contains("\"4 hr 35 min\"", _app.Screen());

            // Departures from 9:40 PM on: only United's 10:10 PM flight is left (times are minutes of the day).
            _app.Tap(LocalizedStrings.FilterResults);
            _app.WaitFor("range slider");
            // The slider takes minutes of the day: 1300 is 21:40 and 1339 is 22:19. That leaves
            // out the 7:40 flight and keeps the 10:10 PM one.
            _app.Phone.Slide(LocalizedStrings.DepartureTime, 1300, 1339);
            Assert.DoesNotContain("7:40", _app.Screen());
            _app.Tap("10:10");
            _app.WaitFor("United Airlines 1101");

            _app.Tap(LocalizedStrings.CallAdvisor);
            var choices = _app.WaitFor(LocalizedStrings.TapToCall);
            // Takes the first number inside square brackets after "└ " in the sheet's text and
            // answers with it. Any listed line will do, since only a +1 dial is checked.
            _app.Answer(Regex.Match(choices, @"└ \[([^\]]+)\]").Groups[1].Value);
            Assert.StartsWith("[dial] +1", Shown("dial"));
        }

        [Fact]
        public void CheckInOpensTheAirlinesCheckInPageInTheApp()
        {
            OpenSegmentMenu("Chicago (ORD) to San Francisco (SFO)", "== FlightDetailsPage ==");
            _app.Tap(LocalizedStrings.CheckIn);

            var screen = _app.WaitFor("== WebViewPage ==");
            // The page URL carries the airline code and the record locator as pnr, and the title
            // names the matching backend page.
            Assert.Contains($"web page: {_app.Server.BaseUrl}web/checkin/UA?pnr=KX4T9Q \"Dash stand-in page: checkin/UA\"", screen);
        }

        [Fact]
        public void TrackMyFlightOpensTheFlightOnFlightAware()
        {
            OpenSegmentMenu("Chicago (ORD) to San Francisco (SFO)", "== FlightDetailsPage ==");
            _app.Tap(LocalizedStrings.TrackMyFlight);

            // Checks flight UAL637 from KORD to KSFO. The date (eight digits) and the time (four
            // digits plus Z) are matched by pattern, so the check does not depend on when the trip
            // runs.
            Assert.Matches(@"^\[url\] https://flightaware\.com/live/flight/UAL637/history/\d{8}/\d{4}Z/KORD/KSFO$", Shown("url"));
        }

        [Fact]
        public void CancellingATripAfterConfirmingSendsTheRequest()
        {
            _app.Tap(LocalizedStrings.AllTrips);
            _app.WaitFor("Boston client workshop");
            _app.Tap("Boston client workshop");
            _app.WaitFor("== TripDetailPage ==");
            _app.Tap("ic_fab_open");
            _app.Tap(LocalizedStrings.CancelTrip);
            _app.Answer(LocalizedStrings.Yes);

            _app.WaitFor(LocalizedStrings.CancelTrip_Success);
            // The store keeps the cancelled trip's id among the user's cancellation requests;
            // BT7M2R is the Boston trip opened above.
            Assert.Contains("BT7M2R", _app.Server.Store.Users.Single(u => u.Email == "alex.morgan@example.com").CancellationRequests);
        }

        [Fact]
        public void BookingWithTheSsoToolSignsTheUserIn()
        {
            OpenMyTripMenu();
            _app.Tap(LocalizedStrings.BookATrip);
            _app.WaitFor("Example Travel booking");
            _app.Tap("Corporate booking (SSO)");

            var screen = _app.WaitFor("Booking for Alex Morgan");
            // The booking URL carries an apiKey query and a sig parameter, and the page greets the
            // user by name.
            Assert.Contains($"web page: {_app.Server.BaseUrl}sso/Booking?apiKey=", screen);
            Assert.Contains("&sig=", screen);
        }

        [Fact]
        public void TripPrepOpensTheSignedInPrepPage()
        {
            OpenMyTripMenu();
            _app.Tap("COVID-19 Journey Prep");

            _app.WaitFor("\"TripPrep for Alex Morgan\"");
        }

        [Fact]
        public void FindFuelMapsTheStationsOnTheWayToTheCarRental()
        {
            OpenSegmentMenu("Hertz at San Francisco International", "== CarRentalDetailPage ==");
            _app.Tap(LocalizedStrings.FindFuel);

            var screen = _app.WaitFor("== MapPage ==");
            // Both the rental desk's pin and a fuel station's pin must be on the map.
            Assert.Contains("pin \"Hertz\" 780 North McDonnell Road", screen);
            Assert.Contains("pin \"Airport Boulevard Fuel\"", screen);
        }

        [Fact]
        public void AirportMapsOfAFlightListItsAirportsAndOpenOne()
        {
            OpenSegmentMenu("New York (JFK) to Chicago (ORD)", "== FlightDetailsPage ==");
            _app.Tap("Airport Maps");
            _app.WaitFor("JFK terminal maps");
            // Only this flight's airports are listed, JFK and ORD; SFO belongs to a later segment.
            Assert.DoesNotContain("SFO terminal maps", _app.Screen());
            _app.Tap("ORD terminal maps");

            _app.WaitFor($"web page: {_app.Server.BaseUrl}web/airports/ORD");
        }

        [Fact]
        public void APartnerAppThatIsNotInstalledOpensItsStorePage()
        {
            _app.Tap(LocalizedStrings.More);
            _app.Tap(LocalizedStrings.Tools);
            _app.WaitFor("Uber");
            _app.Tap("Uber");
            // Uber is not installed, so the app first asks before it opens anything else.
            _app.WaitFor(LocalizedStrings.ContextualItemsNoOpenWebsite);
            _app.Answer(LocalizedStrings.Yes);

            Assert.Equal("[url] market://details?id=com.ubercab", Shown("url"));
        }

        [Fact]
        public void AppLinksOpenTheTripTheyNameAndTheFuelMap()
        {
            // The restart link names trip LN4B8W and segment 2, which must open straight onto the
            // Thames Bank Hotel's detail page.
            _app.Restart("--location", Downtown, "--link", "trip?tripId=LN4B8W&segment=2");
            _app.WaitFor("Thames Bank Hotel");
            Assert.Contains("== HotelDetailPage ==", _app.Screen());

            // A custom-scheme link sent to the running app opens the fuel map; the station shown
            // is the one near the downtown location.
            _app.Phone.Link("alretia-dash://findfuel");
            var screen = _app.WaitFor("== MapPage ==");
            Assert.Contains("pin \"Mission Bay Fuel\"", screen);
        }
    }
}
