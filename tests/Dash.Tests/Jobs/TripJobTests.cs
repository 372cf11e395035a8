/*
 * Checks the trip pages of the sample user: My Trip, All Trips, other travelers' and previous
 * trips, each kind of segment detail, and the background sync. Requests(path) counts the backend's
 * logged requests to a path. Tests compare that count before and after an action to prove that a
 * fetch happened, or that it did not. Crashes collects app crashes, and tests that sign in again
 * or change data end by asserting it is empty.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using Dash.Common.Localization.Resources;
using Dash.Tests.Host;
using DashServer;
using Xunit;
using TestData = Dash.Tests.Data.DataStore;

namespace Dash.Tests.Jobs
{
    // Alex of the sample data, signed in on the phone stand-in, looks at the trips and their segments;
    // the stand-in backend logs the requests the app makes.
    [Collection(TestData.Name)]
    public sealed class TripJobTests : IDisposable
    {
        /// <summary>
        /// A new instance per test means a new app and backend per test, released in Dispose.
        /// </summary>
        private readonly AppDriver _app = AppDriver.StartWithBackend(true);

        public TripJobTests()
        {
            // Every test starts from this point: signed in, with the greeting shown on the main
            // page.
            _app.WaitFor(string.Format(LocalizedStrings.HiTravelerFormat, "Alex"));
        }

        public void Dispose() => _app.Dispose();

        [Fact]
        public void MyTripShowsTheCurrentTripWithWeatherRefreshesOpensASegmentAndSaysWhenThereIsNone()
        {
            // Waits until a weather reading appears. The row pattern then needs the city's weather
            // in the form of digits, °F, a slash, digits and °F.
            var screen = _app.WaitFor("°F / ");
            Assert.Contains("\"Sales kickoff and customer visits\"", screen);
            Assert.Matches("\"New York \\(JFK\\) to Chicago \\(ORD\\)\" · \"United Airlines 1423\" · \"Chicago, IL\" · \"\\d+°F / \\d+°F\"", screen);
            Assert.Contains("\"Capitol Corridor 527\"", screen);

            // The path is matched as the backend logs it, double slash included.
            var before = _app.Requests("/api//trip/current");
            _app.Phone.Refresh();
            Assert.True(_app.Requests("/api//trip/current") > before);

            _app.Tap("Capitol Corridor 527");
            Assert.Contains("== TrainDetailPage ==", _app.WaitFor(LocalizedStrings.TrainDetails));

            // Robin of the sample data has no trips (the tour shows only at the phone's first sign-in).
            _app.Back();
            _app.Tap(LocalizedStrings.More);
            _app.Tap(LocalizedStrings.SignOut);
            _app.Answer(LocalizedStrings.Yes);
            _app.WaitFor("== LoginPage ==");
            _app.Type(LocalizedStrings.Username, "robin@globex.example");
            _app.Type(LocalizedStrings.Password, "Travel-2024");
            _app.Tap(LocalizedStrings.Login);
            // The empty view shows both texts in one label; the screen text joins them with ⏎.
            Assert.Contains($"\"{LocalizedStrings.NoUpcomingTrips} ⏎ {LocalizedStrings.PlanNextTrip}\"", _app.WaitFor(LocalizedStrings.NoUpcomingTrips));
            Assert.Empty(_app.Crashes);
        }

        [Fact]
        public void MyTripShowsTheTripBesideATripAlertWithoutAnId()
        {
            lock (_app.Server.Store.Sync)
            {
                var alex = _app.Server.Store.FindByEmail("alex.morgan@example.com");
                // The alert is stored for trip KX4T9Q, and its alertId is removed from the JSON
                // that Add returns, so the app gets an alert without an id.
                Alerts.Add(alex, "Advisory", "info", "Trip notice", "Bring your badge.", DateTimeOffset.UtcNow, "KX4T9Q").Remove("alertId");
            }

            _app.Tap(LocalizedStrings.More);
            _app.Tap(LocalizedStrings.SignOut);
            _app.Answer(LocalizedStrings.Yes);
            _app.WaitFor("== LoginPage ==");
            // Signing out and back in makes the app load the trip and alerts again, this time with
            // the new alert.
            _app.SignIn();

            _app.WaitFor("Capitol Corridor 527");
            Assert.Empty(_app.Crashes);
        }

        [Fact]
        public void AllTripsListsTheUpcomingTripsAndOpensOne()
        {
            _app.Tap(LocalizedStrings.AllTrips);
            var screen = _app.WaitFor("Boston client workshop");
            Assert.Contains("\"Chicago and San Francisco\"", screen);
            Assert.Contains("\"London partner summit\"", screen);

            _app.Tap("Boston client workshop");
            screen = _app.WaitFor("Acela 2151");
            Assert.StartsWith("== TripDetailPage ==", screen);
            Assert.Contains("\"Back Bay Harbor Hotel\"", screen);
        }

        [Fact]
        public void ViewMyTravelersShowsTheChosenTravelersTrips()
        {
            _app.Tap(LocalizedStrings.AllTrips);
            // Tapping the traveler's name opens the picker of travelers whose trips can be viewed.
            _app.Tap("Alex Morgan");
            var picker = _app.WaitFor(LocalizedStrings.ViewMyTravelers);
            Assert.Contains("\"Sam Rivera\"", picker);

            _app.Tap("Jordan Lee");
            var screen = _app.WaitFor("Seattle customer visit");
            // The header shows the chosen traveler with ▼, and Alex's own Boston trip is no longer
            // listed.
            Assert.Contains("\"Jordan Lee ▼\"", screen);
            Assert.DoesNotContain("Boston client workshop", screen);
        }

        [Fact]
        public void PreviousTripsOpenAsTheUsersOwnTrip()
        {
            _app.Tap(LocalizedStrings.AllTrips);
            _app.Tap(LocalizedStrings.PreviousTrips);
            _app.WaitFor("Washington policy briefing");

            _app.Tap("Washington policy briefing");
            var screen = _app.WaitFor("Acela 2109");
            Assert.StartsWith("== TripDetailPage ==", screen);
            // The previous trip opens as the user's own, so the greeting is still Alex's.
            Assert.Contains(string.Format(LocalizedStrings.HiTravelerFormat, "Alex"), screen);
        }

        [Fact]
        public void TripDetailsShowTheSegmentAlertsAndRefresh()
        {
            _app.Tap(LocalizedStrings.AllTrips);
            _app.Tap("Chicago and San Francisco");
            // The delay text comes from the segment alerts and shows on the trip's detail page.
            var screen = _app.WaitFor("UA 637 is delayed by 25 minutes.");
            Assert.StartsWith("== TripDetailPage ==", screen);
            Assert.Contains("\"Union Square Hotel\"", screen);

            // A refresh of the trip detail page also fetches trip/current.
            var before = _app.Requests("/api//trip/current");
            _app.Phone.Refresh();
            Assert.True(_app.Requests("/api//trip/current") > before);
        }

        [Fact]
        public void FlightDetailsCopyTheNumbersAndOpenTheConnectingFlight()
        {
            _app.Tap("New York (JFK) to Chicago (ORD)");
            _app.WaitFor(LocalizedStrings.FlightDetails);

            _app.Tap("KX4T9Q");
            _app.Tap("UA4829317");
            // Each tap copies its own number, so both clipboard lines must be in Shown.
            Assert.Contains("[clipboard] KX4T9Q", _app.Shown);
            Assert.Contains("[clipboard] UA4829317", _app.Shown);

            _app.Tap(LocalizedStrings.ConnectingFlightDetails);
            var screen = _app.WaitFor("United Airlines 637");
            Assert.Contains("\"UA 637\"", screen);
        }

        [Fact]
        public void HotelDetailsCallTheHotelAndMapItFromTheGeocodedAddress()
        {
            _app.Tap("Union Square Hotel");
            _app.WaitFor(LocalizedStrings.HotelDetails);

            _app.Tap("+1 415-555-0142");
            Assert.Contains("[dial] +14155550142", _app.Shown);

            _app.Tap("222 Mason Street San Francisco");
            var map = _app.WaitFor("== MapPage ==");
            Assert.Contains("pin \"Union Square Hotel\"", map);
            // Exactly one geocode request was made for the hotel's address before its pin was
            // drawn.
            Assert.Equal(1, _app.Requests("/maps/api/geocode/json"));
        }

        [Fact]
        public void TrainDetailsShowTheTrainAndCopyTheConfirmation()
        {
            _app.Tap("Capitol Corridor 527");
            var screen = _app.WaitFor(LocalizedStrings.TrainDetails);
            Assert.Contains("\"Amtrak Capitol Corridor 527, Emeryville to Sacramento\"", screen);

            _app.Tap("AMT3391027");
            Assert.Contains("[clipboard] AMT3391027", _app.Shown);
        }

        [Fact]
        public void CarRentalDetailsShowPickUpDropOffAndCopyTheLoyaltyNumber()
        {
            _app.Tap("Hertz at San Francisco International");
            var screen = _app.WaitFor(LocalizedStrings.CarRentalDetails);
            Assert.StartsWith("== CarRentalDetailPage ==", screen);
            Assert.Contains($"\"{LocalizedStrings.PickUp}\"", screen);
            Assert.Contains("\"H83920177\"", screen);

            _app.Tap("ZE7781204");
            Assert.Contains("[clipboard] ZE7781204", _app.Shown);
        }

        [Fact]
        public void TheSyncTimerBringsANewAlertToTheTabBadgeAndPausesWhileAsleep()
        {
            var badge = $"{LocalizedStrings.Alerts} (";
            // The Alerts tab's badge counts three alerts before the invite.
            _app.WaitFor(badge + "3)");
            // The user and current-trip request counts are taken before the invite.
            var (users, trips) = (_app.Requests("/api//user"), _app.Requests("/api//trip/current"));

            // Jordan invites Alex to his trips; with no input on the phone, the 30-s sync brings the alert once the
            // user (cached a minute) is stale.
            using (var http = new HttpClient())
            {
                // The backend takes the acting user from the x-user-id header, so this POST
                // invites Alex as Jordan.
                http.DefaultRequestHeaders.Add("x-user-id", "u-jordan-lee");
                var invite = new StringContent("{\"email\":\"alex.morgan@example.com\"}", Encoding.UTF8, "application/json");
                Assert.True(http.PostAsync(_app.Server.BaseUrl + "api/share", invite).Result.IsSuccessStatusCode);
            }

            // Waits up to 100 s: a 30-s sync period plus the user's one-minute cache is 90 s at
            // most before the fourth alert can show.
            _app.WaitFor(badge + "4)", 100000);
            Assert.True(_app.Requests("/api//user") > users && _app.Requests("/api//trip/current") > trips);

            // Asleep, the timers stop: two sync periods pass without the trips (cached 45 s) being fetched again.
            _app.Phone.Sleep();
            var asleep = _app.Requests("/api//trip/current");
            // 62 s covers two 30-s periods and outlasts the 45-s trip cache, so an awake app would
            // have fetched trips again.
            Thread.Sleep(TimeSpan.FromSeconds(62));
            Assert.Equal(asleep, _app.Requests("/api//trip/current"));

            // Back in the foreground the app syncs at once.
            _app.Phone.Resume();
            // A new trip request must appear within 10 s of resuming.
            Assert.True(SpinWait.SpinUntil(() => _app.Requests("/api//trip/current") > asleep, 10000));
            Assert.Empty(_app.Crashes);
        }
    }
}
