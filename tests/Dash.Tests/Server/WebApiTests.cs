using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Dash.Data;
using Dash.Data.Models;
using Dash.Data.Models.Dto;
using Dash.Data.Models.Post;
using Xunit;
using TestData = Dash.Tests.Data.DataStore;

namespace Dash.Tests.Server
{
    // WebApi, as the app creates it, against the stand-in backend with its sample data.
    [Collection(TestData.Name)]
    public sealed class WebApiTests : IDisposable
    {
        private const string Alex = "alex.morgan@example.com";
        private const string Password = "Travel-2024";
        private static readonly CancellationToken None = CancellationToken.None;

        private readonly SampleBackend _backend = new SampleBackend();

        private static WebApi Api => WebApi.Instance;

        public void Dispose() => _backend.Dispose();

        private async Task SignInAsync(string email, string password = Password)
        {
            var login = await Api.LoginAsync(email, password, "@2x");
            Assert.True(login.Authenticated, login.Message);
            _backend.UserToken = login.UserId;
        }

        [Fact]
        public async Task LoginAnswersTheTokenForTheRightPasswordAndTheServersMessageForAWrongOne()
        {
            var wrong = await Api.LoginAsync(Alex, "not-the-password", "@2x");
            var right = await Api.LoginAsync(Alex, Password, "@2x");

            Assert.False(wrong.Authenticated);
            Assert.Equal("The user name or password is incorrect.", wrong.Message);
            Assert.Equal("u-alex-morgan", right.UserId);
            Assert.StartsWith(_backend.Server.BaseUrl + "content/", right.Resources.Single(r => r.Key == "ClientLogoUrl").Url);
        }

        [Fact]
        public async Task WithoutATokenTheServerAnswers401AndWebApiGivesNothing()
        {
            Assert.Null(await Api.GetUserAsync(None));
            Assert.Null(await Api.GetTripsAsync(None));

            await SignInAsync(Alex);

            Assert.Equal(Alex, (await Api.GetUserAsync(None)).Email);
        }

        [Fact]
        public async Task TheTripsAreTheUsersCurrentAndComingOnesWithEverySegmentKindAndDatesNearToday()
        {
            await SignInAsync(Alex);

            var trips = await Api.GetTripsAsync(None);
            var previous = await Api.GetSummariesPreviousTripsAsync(None, string.Empty);
            var shared = await Api.GetSummariesTripAsync(None, "u-sam-rivera");
            var notShared = await Api.GetSummariesTripAsync(None, "u-taylor-kim");
            var sharing = (await Api.GetSharedUserSummaries(None)).UserSummary;
            var arranged = (await Api.GetArrangedUserSummaries(None)).UserSummary;

            var current = trips.CurrentTrip;
            Assert.Equal("KX4T9Q", current.TripId);
            Assert.Equal(new[] { "car_rental", "flight", "hotel", "rail" }, current.TripSegments.Select(s => s.SegmentType).Distinct().OrderBy(t => t));
            Assert.Contains(current.TripSegments, s => s.SegmentFooter.Any(f => f.Key == "connectingFlight"));
            Assert.InRange((current.TripSegments[0].StartDateUtc - DateTime.UtcNow).TotalHours, 0, 24);
            Assert.Equal(new[] { "KX4T9Q", "BT7M2R", "LN4B8W" }, trips.Trips.Select(t => t.TripId));
            Assert.Equal(new[] { "PV3D8C" }, previous.Trips.Select(t => t.TripId));
            Assert.Equal(new[] { "SR5D1N" }, shared.Trips.Select(t => t.TripId));
            Assert.Null(notShared);
            Assert.Equal("u-sam-rivera", sharing.Single().UserId);
            Assert.NotEmpty(sharing.Single().Alerts);
            Assert.Equal("u-jordan-lee", arranged.Single().UserId);
        }

        [Fact]
        public async Task WeatherAndAlternateFlightsFollowTheSegment()
        {
            await SignInAsync(Alex);
            var trips = await Api.GetTripsAsync(None);
            var london = trips.Trips.Single(t => t.TripId == "LN4B8W");
            var flight = london.TripSegments[0];

            var weather = await Api.GetWeatherAsync(trips.CurrentTrip.TripSegments[1].SegmentEnd, false, None);
            var alternates = await Api.GetAlternateFlights(london.TripId, flight, None, true);

            Assert.Equal(DateTime.Today, weather[0].WeatherDate.Date);
            Assert.False(string.IsNullOrEmpty(weather[0].WeatherIcon));
            var first = alternates.FlightsCollection[0].Flights[0];
            Assert.Equal(("BA", "112", "JFK", "LHR"), (first.MarketingVendor.Code, first.FlightNumber, first.StartAirport.Code, first.EndAirport.Code));
            Assert.Equal(flight.StartDate.Date, DateTimeOffset.Parse(first.StartDateTime).DateTime.Date);
        }

        [Fact]
        public async Task ASharedTripReachesTheOtherUserWhoAcceptsTheInvitation()
        {
            await SignInAsync(Alex);
            var made = await Api.ShareNewTrip(new ShareTrip { Email = "taylor.kim@example.com", TripId = "LN4B8W", ShareAlerts = true }, None);
            string sharedId = made.Item2.Single().SharedId;

            await SignInAsync("taylor.kim@example.com");
            var invitation = (await Api.GetUserAsync(None)).Alerts.Single(a => a.Type == "STripInvite" && a.Data == sharedId);
            var answer = await Api.RespondToShareRequestAsync(invitation.Data, true, None);
            var visible = await Api.GetSummariesTripAsync(None, "u-alex-morgan");

            await SignInAsync(Alex);
            var share = (await Api.GetUserAsync(None)).SharedTrips.Single(s => s.SharedId == sharedId);
            var deleted = await Api.DeleteShareTripAsync(sharedId, None);

            Assert.True(made.Item1);
            Assert.True(answer.Successful);
            Assert.Equal(new[] { "LN4B8W" }, visible.Trips.Select(t => t.TripId));
            Assert.Equal("ViewingMySharedTrips", share.Status);
            Assert.True(deleted.Success);
        }

        [Fact]
        public async Task AlertsAreMarkedReadAndDeleted()
        {
            await SignInAsync(Alex);
            var alerts = (await Api.GetUserAsync(None)).Alerts;

            Assert.True(await Api.SetAlertsAsRead(alerts.Where(a => !a.Read).ToArray(), None));
            Assert.True((await Api.DeleteAlertsAsync(None, alerts[0])).Successful);

            var after = (await Api.GetUserAsync(None)).Alerts;
            Assert.All(after, a => Assert.True(a.Read));
            Assert.DoesNotContain(after, a => a.AlertId == alerts[0].AlertId);
        }

        [Fact]
        public async Task SettingsMembershipsAndCalendarSubscriptionsAreStoredAndServedBack()
        {
            await SignInAsync(Alex);
            var setting = (await Api.GetPushNotificationsSettings(None)).Settings.Single(s => s.Type == "GateChange");
            var turnedOff = new PushNotificationSetting { Type = setting.Type, Title = setting.Title, Enabled = !setting.Enabled };
            var memberships = new Memberships();
            memberships.AirlineMemberships.Add(new AirlineMembership { Vendor = "DL", MemberNumber = "9001" });

            Assert.True(await Api.SavePushNotificationSettingsAsync(turnedOff, None));
            Assert.True((await Api.AddUpdateMembershipsAsync(memberships, None)).Successful);
            Assert.True(await Api.SaveCalendarSubscriptionSetting("team@example.com", None));
            var calendars = (await Api.GetCalendarSubscriptionSettings(None)).CalendarSettings;
            Assert.True(await Api.DeleteCalendarSubscriptionSetting(calendars.Single(c => c.Email == "team@example.com").Uid, None));

            Assert.Equal(!setting.Enabled, (await Api.GetPushNotificationsSettings(None)).Settings.Single(s => s.Type == "GateChange").Enabled);
            var saved = await Api.GetMembershipsAsync(None);
            Assert.Equal(("DL", "9001"), (saved.AirlineMemberships.Single().Vendor, saved.AirlineMemberships.Single().MemberNumber));
            Assert.Empty(saved.HotelMemberships);
            Assert.DoesNotContain((await Api.GetCalendarSubscriptionSettings(None)).CalendarSettings, c => c.Email == "team@example.com");
        }

        [Fact]
        public async Task ToolsLocationsNewsAndVendorsComeFromTheUsersCompany()
        {
            await SignInAsync(Alex);

            var tools = await Api.GetToolsAsync("Tool", None);
            var more = await Api.GetToolsAsync("More", None);
            var offices = await Api.GetOfficeLocationsAsync(None);
            var news = await Api.GetNewsAsync(None);
            var vendors = await Api.GetVendorsAsync(None);
            var feedback = await Api.SendFeedbackAsync("The new trip page is great.", None);

            Assert.NotEmpty(tools.InfoTools.Single(t => t.Name == "Airport Maps").Items);
            Assert.Contains(more.InfoTools, t => t.Icon == "Company_Locations");
            Assert.Contains(offices.Locations, l => l.HasChildren());
            Assert.Contains(news.Categories.SelectMany(c => c.Items), i => i.Attachments.Any() && i.Content.Contains(_backend.Server.BaseUrl));
            Assert.Contains(vendors.AirVendors, v => v.Code == "UA");
            Assert.Equal("Thank you for your feedback.", feedback);
        }

        [Fact]
        public async Task InvoicesArePagedAndEachOneIsAPdf()
        {
            await SignInAsync(Alex);

            var page = await Api.GetInvoices(0, None);
            var pdf = await Api.GetInvoiceAsync(page.Invoices.First().Uid);

            Assert.Equal((2, 1), (page.Total, page.Last));
            Assert.Equal("%PDF", Encoding.ASCII.GetString(pdf, 0, 4));
        }

        [Fact]
        public async Task RegistrationFollowsTheCompanyOfTheEmailDomain()
        {
            var company = await Api.GetClientSummaryAsync("example.com", "@2x", None);
            var closed = await Api.GetClientSummaryAsync("globex.example", "@2x", None);
            var registered = await Api.RegisterUserAsync(new RegisterUserModel
            {
                Username = "new.person@example.com", Email = "new.person@example.com", Password = "secret-12",
                FirstName = "New", LastName = "Person", TripId = string.Empty, WorkCountry = "CA"
            }, None);
            var login = await Api.LoginAsync("new.person@example.com", "secret-12", "@2x");
            var unknown = await Api.ForgotPasswordAsync("nobody@example.com", None);

            Assert.True(company.EnableRegistration);
            Assert.Contains(company.Countries, c => c.Code == "CA");
            Assert.False(closed.EnableRegistration);
            Assert.True(registered.Success, registered.Message);
            Assert.True(login.Authenticated);
            Assert.False(unknown.Successful);
            Assert.Equal("No account uses the e-mail address nobody@example.com.", unknown.Message);
        }

        [Fact]
        public async Task ASupportUserMasqueradesAsTheTravelerAndATravelerMayNot()
        {
            await SignInAsync("support@example.com", "Support-2024");
            var masquerade = await Api.MasqueradeAsync("?user=alex.morgan@example.com", None);
            _backend.AuditToken = _backend.UserToken;
            _backend.UserToken = masquerade.Data.Token;
            var seen = await Api.GetUserAsync(None);

            _backend.AuditToken = null;
            await SignInAsync(Alex);
            var refused = await Api.MasqueradeAsync("?user=sam.rivera@example.com", None);

            Assert.Equal(Alex, seen.Email);
            Assert.False(refused.Successful);
            Assert.Equal("alex.morgan@example.com may not masquerade as other users.", refused.Message);
        }

        [Fact]
        public async Task ACancellationIsRequestedOnceAndTheTripIsNoLongerCancellable()
        {
            await SignInAsync(Alex);

            Assert.True(await Api.RequestCancelTripAsync("BT7M2R", None));
            Assert.False(await Api.RequestCancelTripAsync("BT7M2R", None));
            Assert.False((await Api.GetTripsAsync(None)).Trips.Single(t => t.TripId == "BT7M2R").Cancellable);
        }
    }
}
